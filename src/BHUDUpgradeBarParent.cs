using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Shared HUD slot with the progress of the bound entity's running work: child "Bar" (an Image
/// filled by the part done) and child "Time" (the time left).
/// </summary>
public class BHUDUpgradeBarParent : BHUD
{
    private Image _bar;
    private TextMeshProUGUI _time;

    public override void init()
    {
        _bar = transform.Find("Bar").GetComponent<Image>();
        _time = transform.Find("Time").GetComponent<TextMeshProUGUI>();
    }

    protected override void refresh()
    {
        BattleMapEntityController controller = _entity.getController();
        BarHelper bar = controller.getBarHelper();
        if (bar == null)
            return;
        _bar.fillAmount = Mathf.Clamp01(bar.getPertentageCompletedInversed());
        _time.text = TimeUtils.getTimeString(controller.getRemainingTime(), true, 2);
    }
}
