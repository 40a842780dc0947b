/*
 * Builds the unit buttons once in Awake from the first-level attack units. Each updateData binds
 * the dialog to one barrack, greys out locked units, and subscribes to unit production so the
 * queue rebuilds when that barrack produces. Training, cancelling and finishing go to the barrack,
 * and the queue rows are then rebuilt from its production. The time and gem cost refresh every
 * frame while visible, and hide drops the production subscription.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The barrack's training dialog: a button per attack unit (Dialog/Content/Units/Unit &lt;unit name&gt;, a
/// GUIHoldElement, as the tutorial finds it) that trains one, the training queue with a row per kind of
/// unit (Dialog/Content/Queue/List, from _prefabProductionElement; a row's remove control takes one
/// back), the time left and the gems to finish it all now (Dialog/Content/Queue/FinishButton).
/// </summary>
public class GUIBarrackDialog : GUIBuildingDialog
{
    /// <summary>
    /// Assigned in the inspector; refreshQueue makes one copy per queued kind.
    /// </summary>
    public GUIBarrackProductionElemnt _prefabProductionElement;

    private Transform _units;
    private Transform _queue;
    private TextMeshProUGUI _timeText;
    private TextMeshProUGUI _finishNowCost;
    private GameObject _infoButton;
    private Barrack _barrack;
    private readonly List<GUIBarrackProductionElemnt> _rows = new List<GUIBarrackProductionElemnt>();

    protected override void Awake()
    {
        base.Awake();
        _units = transform.Find("Dialog/Content/Units");
        _queue = transform.Find("Dialog/Content/Queue/List");
        _timeText = transform.Find("Dialog/Content/Queue/Time").GetComponent<TextMeshProUGUI>();
        _finishNowCost = transform.Find("Dialog/Content/Queue/FinishButton/Cost").GetComponent<TextMeshProUGUI>();
        _infoButton = transform.Find("Dialog/Content/InfoButton").gameObject;
        foreach (UnitModel model in BaseModel<UnitModel>.getAllExcelRowsFirstLevel())
        {
            if (model.UnitType == UnitModel.UnitTypeStr.Attack)
            {
                addUnitButton(model);
            }
        }
    }

    private void addUnitButton(UnitModel model)
    {
        // updateData reads the unit back by stripping the "Unit " prefix from this name, so the
        // two must match.
        GameObject go = new GameObject("Unit " + model.Name);
        go.transform.SetParent(_units, false);
        go.AddComponent<Image>().sprite = SpriteCache<GarnoVikSpriteCache>.Instance.getGUISprite(model.IconExportName);
        go.AddComponent<Button>();
        // The model is captured per button, so each hold trains its own unit.
        go.AddComponent<GUIHoldElement>().init(() => clickInUnit(model));
    }

    public override void updateData(BattleMapGameEntity entity)
    {
        base.updateData(entity);
        // Removing before adding keeps a single subscription when the dialog is updated again
        // without hide.
        Singleton<UnitProductionManager>.Instance.OnProduceAUnit -= onProduceAUnit;
        Singleton<UnitProductionManager>.Instance.OnProduceAUnit += onProduceAUnit;
        // Throws InvalidCastException for any entity that is not a Barrack.
        _barrack = (Barrack)entity;
        if (_headerText != null)
        {
            _headerText.text = TextModel.findByNameAndReplaceLbs(_barrack.buildingModel.NameTID);
        }
        foreach (Transform button in _units)
        {
            UnitModel model = BaseModel<UnitModel>.FindByName(button.name.Substring("Unit ".Length));
            // Grey marks units the barrack has not unlocked, and button names that match no model.
            button.GetComponent<Image>().color = model != null && _barrack.isUnlocked(model) ? Color.white : Color.gray;
        }
        refreshQueue();
    }

    private void onProduceAUnit(int buildingID, TID tid, int level, int unitID)
    {
        // Production events arrive for every building; only this barrack's events rebuild the
        // queue.
        if (_barrack != null && buildingID == _barrack.getID())
        {
            refreshQueue();
        }
    }

    private void refreshQueue()
    {
        foreach (GUIBarrackProductionElemnt row in _rows)
        {
            // Destroy takes effect only at the end of the frame, so detaching first takes the old
            // rows out of the queue list at once.
            row.transform.SetParent(null);
            Destroy(row.gameObject);
        }
        _rows.Clear();
        // No production means an empty queue; the time and cost are refreshed either way.
        Productions.UnitProduction prod = _barrack.getProduction();
        if (prod != null)
        {
            foreach (UnitProfiles.UnitP p in prod.getUnitPrototypes())
            {
                GUIBarrackProductionElemnt row = Instantiate(_prefabProductionElement);
                row.transform.SetParent(_queue, false);
                // One row per prototype, built from its queued TID and level, with p.count as its
                // amount.
                row.init(this, BaseModel<UnitModel>.getByTID(p.tid, p.level));
                row.setAmount(p.count);
                _rows.Add(row);
            }
        }
        updateTime();
    }

    private void updateTime()
    {
        _timeText.text = TimeUtils.getFullTimeString(_barrack.getRemainingSec(), false);
        _finishNowCost.text = _barrack.getGemsToFinishNow().ToString();
    }

    private void Update()
    {
        if (_barrack != null && isVisible())
        {
            updateTime();
        }
    }

    /// <summary>Trains one unit of the kind, or tells why it cannot.</summary>
    public void clickInUnit(UnitModel model)
    {
        UnitModel trained = Barrack.researchedModel(model.TID);
        // Checks against the researched level's model, and TID_NONE means training is allowed. The
        // message fills <level> and <resource> from that same model.
        TID why = _barrack.whyCannotTrain(trained);
        if (why != TID.TID_NONE)
        {
            Singleton<BothGUIManager>.Instance.showMessage(why, Color.red,
                "<level>", trained.BuildingUnlockLevel.ToString(), "<resource>", trained.TrainingResource);
            return;
        }
        _barrack.trainUnit(model.TID);
        refreshQueue();
    }

    /// <summary>Takes one unit of the kind back out of the queue.</summary>
    public void clickInRemove(UnitModel model)
    {
        _barrack.cancelUnit(model.TID);
        refreshQueue();
    }

    public void clickInFinishNow()
    {
        // The && short-circuits: while the building is upgrading, spendGems is never called and no
        // gems are taken.
        if (!_barrack.getController().isUpgrading() && _GUIManager.spendGems(_barrack.getGemsToFinishNow(), this))
        {
            _barrack.finishNow();
            refreshQueue();
        }
    }

    /// <summary>Shows or hides the info button (the tutorial hides it).</summary>
    public void enableInfoButton(bool enable)
    {
        _infoButton.SetActive(enable);
    }

    public override void hide()
    {
        Singleton<UnitProductionManager>.Instance.OnProduceAUnit -= onProduceAUnit;
        base.hide();
    }
}
