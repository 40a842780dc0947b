/*
 * Panel showing the player's level, the experience within that level and the text for the next
 * level, all filled from the main player's experience on updateData. While the panel is active,
 * any touch or key press asks the owning PlayerExpCounter to close it.
 */
using UnityEngine;
using System.Collections.Generic;

using TMPro;

public class PlayerExperienceAditionalInfo : GUIElement
{
    private TextMeshProUGUI _textLevel;
    private TextMeshProUGUI _expValue;
    private TextMeshProUGUI _nextLevelText;

    private PlayerExpCounter _playerCounter;

    /// <summary>
    /// This must run before updateData or Update, which use the fields set here.
    /// </summary>
    public void init(PlayerExpCounter playerCounter)
    {
        _playerCounter = playerCounter;
        _textLevel = transform.Find("BG/Level").GetComponent<TextMeshProUGUI>();
        _expValue = transform.Find("BG/Exp").GetComponent<TextMeshProUGUI>();
        _nextLevelText = transform.Find("BG/nextLevelText").GetComponent<TextMeshProUGUI>();
    }
    public void updateData()
    {
        int xp = Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().getCurrentValue(EResource.EXPERIENCE);

        int level;
        int remainingXP;
        PowerLevelExperienceModel.getLevelAndRemainingXP(xp, out level, out remainingXP);

        int currentLevelXpMax = PowerLevelExperienceModel.getMaxXP(level);


        _textLevel.text = level.ToString();
        // For example, 30 experience into a level capped at 120 shows "30/120", and the next-level
        // text inserts level + 1.
        _expValue.text = remainingXP + "/" + currentLevelXpMax;

        KeyValuePair<string, string> kvpLevel = new KeyValuePair<string, string>("<level>", (level + 1).ToString());
        _nextLevelText.text = TextModel.findByNameAndReplaceLbs(TID.TID_TEXT_TO_LEVEL, kvpLevel);
    }

    public void Update()
    {
        if (Input.touchCount > 0 || Input.anyKeyDown)
        {
            _playerCounter.closeAditionalInfo();
        }
    }
}
