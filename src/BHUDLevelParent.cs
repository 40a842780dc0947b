using System.Collections.Generic;
using TMPro;

/// <summary>
/// Shared HUD slot showing the selected entity's level (child "Level", a TextMeshProUGUI), as
/// TID_UNIT_LEVEL_GUI words it.
/// </summary>
public class BHUDLevelParent : BHUD
{
    private TextMeshProUGUI _level;

    public override void init()
    {
        _level = transform.Find("Level").GetComponent<TextMeshProUGUI>();
    }

    protected override void refresh()
    {
        KeyValuePair<string, string> level = new KeyValuePair<string, string>("<level>", _entity.getCommonModel().getLevel().ToString());
        _level.text = TextModel.findByNameAndReplaceLbs(TID.TID_UNIT_LEVEL_GUI, level);
    }
}
