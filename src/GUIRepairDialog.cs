/*
 * Shows a repair dialog for a damaged building with its half-destroyed and intact images, the
 * repair time and the repair cost. Clicking repair hands the building to BuildingManager and
 * closes the dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
public class GUIRepairDialog : GUIBuildingDialog
{
    private Image _destroyedTH;
    private Image _fullTH;
    private TextMeshProUGUI _descText;

    private TextMeshProUGUI _timeText;

    private TextMeshProUGUI _price;
    private Image _resourceImage;

    protected override void Awake()
    {
        base.Awake();

        _destroyedTH = transform.Find("Dialog/Content/Top/DestroyTHImage").GetComponent<Image>();
        _fullTH = transform.Find("Dialog/Content/Top/FullTHImage").GetComponent<Image>();

        _descText = transform.Find("Dialog/Content/Bot/Text").GetComponent<TextMeshProUGUI>();
        _timeText = transform.Find("Dialog/Content/Bot/TimerText").GetComponent<TextMeshProUGUI>();

        _price = transform.Find("Dialog/Content/Bot/Button/Data/Text").GetComponent<TextMeshProUGUI>();
        _resourceImage = transform.Find("Dialog/Content/Bot/Button/Data/Resource").GetComponent<Image>();
    }

    public override void updateData(BattleMapGameEntity entity)
    {
        base.updateData(entity);

        // The cast uses as, so the entity's common model must be a BuildingModel for the lines
        // below to work.
        var currentBModel = entity.getCommonModel() as BuildingModel;

        _destroyedTH.sprite = SpriteCache<GarnoVikSpriteCache>.Instance.getBuildingSprite(currentBModel.HalfDestroyedImg);
        _fullTH.sprite = SpriteCache<GarnoVikSpriteCache>.Instance.getBuildingSprite(currentBModel.ExportName);

        _timeText.text = TimeUtils.getTimeString((double)currentBModel.getRepairTotalTime(), false, 2);

        var price = currentBModel.RepairCost;
        // The amount comes from RepairCost, but the resource type comes from the first level's
        // build cost.
        var resource = currentBModel.getBMFirstLevel().getResourceCost();
        // The price text is white when the player has enough of that resource and red otherwise.
        if (_requirement.haveEnoughResource(resource, price))
        {
            _price.color = Color.white;
        }
        else
        {
            _price.color = Color.red;
        }
        _price.text = price.ToString();
        _resourceImage.sprite = ResourceModel.getResourceIcon(resource);
    }

    public void clickInRepair()
    {
        Singleton<BuildingManager>.Instance.checkRepairEntity(_bmEntity);

        // The dialog closes right after the building is handed to BuildingManager.
        hide();
    }
}
