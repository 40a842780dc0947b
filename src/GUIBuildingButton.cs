/*
 * Shows the price or status on one action button of a selected building, chosen by the button's
 * type. init caches the parent manager, the Button and the price texts, so it must run before
 * updateData. updateData stores the entity and dispatches to one updater by type. The cost
 * updaters set the resource icon, tint the amount red when it is unaffordable, store themselves in
 * _lastUpdateData and register one resource listener that re-runs that delegate. The timed views
 * poll with InvokeRepeating, and hideButton and OnDestroy cancel those polls and detach the
 * listeners.
 */
using TMPro;
using GarnoVik.Loading;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class GUIBuildingButton : MonoBehaviour
{

    /// <summary>
    /// Public, so Unity serializes it; nothing in this class assigns it, so updateDataByButtons
    /// reads whatever value was set beforehand.
    /// </summary>
    public GUIBuildingButtonsManager.TYPE_BUTTON _type;
    /// <summary>
    /// Entity from the last updateData call; onChangeInResource and updateButtonForCollect read it
    /// later, so it must stay valid while listeners or polls are live.
    /// </summary>
    private BattleMapGameEntity _bmEntity;
    private GUIBuildingButtonsManager _buttonManager;
    private Button _button;
    /// <summary>
    /// Holds the controller's getCostToFinishNow, set by the finish-now path and called each second
    /// by updateButtonAmountForFinishNow.
    /// </summary>
    private UpdateAmount _methodToUpdateAmount;
    private TextMeshProUGUI _text;
    /// <summary>
    /// Null when the prefab has no ButtonPriceText2 child; both upgrade updaters use it whatever
    /// the cost, so UPGRADE buttons need that child.
    /// </summary>
    private TextMeshProUGUI _text2;
    /// <summary>
    /// Lets addResourceListener register at most one handler between removals;
    /// removeResourceListener clears it.
    /// </summary>
    private bool _alreadyAddListener;
    /// <summary>
    /// The updater that last drew the price, re-run with the same entity when a watched resource
    /// changes.
    /// </summary>
    private LastUpdateData _lastUpdateData;
    /// <summary>
    /// Resource of the registered handler, kept because removal must name the same resource it was
    /// added for.
    /// </summary>
    private EResource _lastRes;

    private int _invokeId;

    private delegate void LastUpdateData(BattleMapGameEntity entity);
    private delegate int UpdateAmount();

    /// <summary>
    /// ButtonPriceText is required, because the chained Find on a missing child throws;
    /// ButtonPriceText2 is optional.
    /// </summary>
    public void init()
    {
        _buttonManager = GetComponentInParent<GUIBuildingButtonsManager>();
        _button = GetComponent<Button>();
        // Forwards the click with this button, so the manager can read its type and entity through
        // the getters below.
        _button.GetComponent<Button>().onClick.AddListener(() => {  _buttonManager.clickButton(this); });
        _text = transform.Find("ButtonPriceBG").Find("ButtonPriceText").GetComponent<TextMeshProUGUI>();
        var trans = transform.Find("ButtonPriceBG").Find("ButtonPriceText2");
        if (trans != null)
        {
            _text2 = trans.GetComponent<TextMeshProUGUI>();
        }
    }

    /// <summary>
    /// Stops every polling invoke on this component and detaches the support and resource handlers,
    /// so a hidden button stops refreshing; it also clears the grey tint the collect poll may have
    /// set.
    /// </summary>
    public void hideButton()
    {
        CancelInvoke();
        Singleton<DataPersistent>.Instance.getMainPlayer().getSupportSys().OnUnitChange -= updataDataSupportButtonListener;
        removeResourceListener(_lastRes);
        GetComponent<Image>().color = Color.white;
    }

    public void updateData(BattleMapGameEntity entity)
    {
        _bmEntity = entity;
        updateDataByButtons(entity);
    }

    public BattleMapGameEntity getBMEntity()
    {
        return _bmEntity;
    }

    public GUIBuildingButtonsManager.TYPE_BUTTON getTypeButton()
    {
        return _type;
    }

    /// <summary>
    /// Collect types and types without an updater hide the price panel; SUPPORT ignores the entity
    /// because it reads the player's clan and support state.
    /// </summary>
    private void updateDataByButtons(BattleMapGameEntity entity)
    {
        switch (_type)
        {
            case GUIBuildingButtonsManager.TYPE_BUTTON.UPGRADE:
                updateDataUpgradeButton(entity);
                break;

            case GUIBuildingButtonsManager.TYPE_BUTTON.REMOVE:
                updateDataRemoveButton(entity);
                break;

            case GUIBuildingButtonsManager.TYPE_BUTTON.FINISH_NOW:
                updateDataFinishNowButton(entity);
                break;

            case GUIBuildingButtonsManager.TYPE_BUTTON.COLLECT_FOOD:
            case GUIBuildingButtonsManager.TYPE_BUTTON.COLLECT_GOLD:
                updateDataCollectButton(entity);
                transform.Find("ButtonPriceBG").gameObject.SetActive(false);
                break;

            case GUIBuildingButtonsManager.TYPE_BUTTON.SUPPORT:
                updateDataSupportButton();

                break;

            case GUIBuildingButtonsManager.TYPE_BUTTON.REPAIR_TOWN_HALL:
                updateRepairTownHallButton(entity);
                break;

            default:
                transform.Find("ButtonPriceBG").gameObject.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// The entity must be a TownHall, or the as-cast yields null and the next line throws; the
    /// resource comes from the first level, the amount from RepairCost.
    /// </summary>
    private void updateRepairTownHallButton(BattleMapGameEntity entity)
    {
        transform.Find("ButtonPriceBG").gameObject.SetActive(true);

        TownHall townHall = entity as TownHall;
        BuildingModel model = townHall.getCommonModel() as BuildingModel;

        var symbolToShow = transform.Find("ButtonPriceBG/ButtonPriceText/Symbol").GetComponent<Image>();
        transform.Find("ButtonPriceBG").gameObject.SetActive(true);

        var res = model.getBMFirstLevel().getResourceCost();
        var amount = model.RepairCost;

        symbolToShow.sprite = getResourceSprite(res);
        
        if (!Singleton<Requirements>.Instance.haveEnoughResource(res, amount))
        {
            _text.color = Color.red;
        }
        else
        {
            _text.color = Color.white;
        }

        _text.text = amount.ToString(); 
        _lastUpdateData = delegate (BattleMapGameEntity entity2) { updateRepairTownHallButton(entity2); };
        addResourceListener(res);
    }

    /// <summary>
    /// The panel shows only while the player has a clan. If housing is not full, it polls the
    /// request cooldown every 0.5 s from now on; if full, it shows the FULL word. For example, 20
    /// of 25 housing starts the poll, and 25 of 25 shows FULL.
    /// </summary>
    private void updateDataSupportButton()
    {
        ClanSys clanSys = Singleton<DataPersistent>.Instance.getMainPlayer().getClanSys();
        if (clanSys.hasClan())
        {
            transform.Find("ButtonPriceBG").gameObject.SetActive(true);
            SupportSys supportSys = Singleton<DataPersistent>.Instance.getMainPlayer().getSupportSys();

            // Removing first keeps a single handler however often this runs.
            supportSys.OnUnitChange -= updataDataSupportButtonListener;
            supportSys.OnUnitChange += updataDataSupportButtonListener;

            // Cancelling by name first keeps repeated calls from stacking polls, and it also stops
            // the countdown once housing becomes full.
            CancelInvoke("updataDataSupportButtonRepeating");
            if (supportSys.getHousingSpaceAllUnits() < supportSys.getMaxHousingSpace())
            {
                InvokeRepeating("updataDataSupportButtonRepeating", 0, 0.5f);
            }
            else
            {

                string textTemp = TextModel.findByNameAndReplaceLbs(TID.TID_WORD_FULL, new KeyValuePair<string, string>[0]).ToUpper();

                _text.text = textTemp;
                _text.color = Color.white;
            }
        }
        else
        {
            transform.Find("ButtonPriceBG").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The count arguments are ignored because updateDataSupportButton reads the support system
    /// again.
    /// </summary>
    private void updataDataSupportButtonListener(int current, int max)
    {
        updateDataSupportButton();
    }

    /// <summary>
    /// Shows READY in white once the next-request time has passed, otherwise the remaining seconds
    /// in red; for example, next request at 1000 and now 940 passes 60 to getTimeString.
    /// </summary>
    private void updataDataSupportButtonRepeating()
    {
        // Leaving the clan cancels every invoke on this component, not only this poll, and hides
        // the panel.
        if (!Singleton<DataPersistent>.Instance.getMainPlayer().getClanSys().hasClan())
        {
            CancelInvoke();
            transform.Find("ButtonPriceBG").gameObject.SetActive(false);

        }

        double timeOfNextCanRequest = Singleton<DataPersistent>.Instance.getMainPlayer().getClanSys().getTimeNextRequest();
        double now = SingletonEntity<GlobalTimePlanner>.Instance.nowSec();

        string text = string.Empty;
        if (timeOfNextCanRequest < now)
        {
            text = TextModel.findByNameAndReplaceLbs(TID.TID_WORD_READY, new KeyValuePair<string, string>[0]).ToUpper();

            _text.color = Color.white;
        }
        else
        {
            text = TimeUtils.getTimeString(timeOfNextCanRequest - now, false, 2);

            _text.color = Color.red;
        }
        _text.text = text;
    }

    /// <summary>
    /// With more than one wall selected it shows the combined wall price instead. Otherwise the
    /// first line shows the upgrade cost, and the second line appears only when getUpgradeCost2 is
    /// above 0.
    /// </summary>
    private void updateDataUpgradeButton(BattleMapGameEntity entity)
    {
        if (Singleton<TouchController>.Instance.getTouchOnBattleMapEntity().getWallsSelection() != null &&
            Singleton<TouchController>.Instance.getTouchOnBattleMapEntity().getWallsSelection().getWallsSelected().Count > 1)
        {
            updateDataUpgradeWalls();
            return;
        }

        var symbolToShow = transform.Find("ButtonPriceBG/ButtonPriceText/Symbol").GetComponent<Image>();
        transform.Find("ButtonPriceBG").gameObject.SetActive(true);

        EResource res = entity.getCommonModel().getResourceCost();
        int amount = entity.getCommonModel().getUpgradeCost();

        symbolToShow.sprite = getResourceSprite(res);

        if (!Singleton<Requirements>.Instance.haveEnoughResource(res, amount))
        {
            _text.color = Color.red;
        }
        else
        {
            _text.color = Color.white;
        }

        _text.text = amount.ToString();
        // Stored before addResourceListener so the handler always has an updater to call.
        _lastUpdateData = delegate (BattleMapGameEntity entity2) { updateDataUpgradeButton(entity2); };
        addResourceListener(res);
        amount = entity.getCommonModel().getUpgradeCost2();
        if (amount > 0)
        {
            if (!_text2.gameObject.activeSelf)
            {
                _text2.gameObject.SetActive(true);
            }
            symbolToShow = transform.Find("ButtonPriceBG/ButtonPriceText2/Symbol").GetComponent<Image>();

            res = entity.getCommonModel().getResourceCost2();
            amount = entity.getCommonModel().getUpgradeCost2();
            symbolToShow.sprite = getResourceSprite(res);

            if (!Singleton<Requirements>.Instance.haveEnoughResource(res, amount))
            {
                _text2.color = Color.red;
            }
            else
            {
                _text2.color = Color.white;
            }

            _text2.text = amount.ToString();
            addResourceListener(res);
        }
        else
        {
            if (_text2.gameObject.activeSelf)
            {
                _text2.gameObject.SetActive(false);
            }
        }

    }

    /// <summary>
    /// Sums the upgrade cost of the selected walls. finalCost counts only walls below their last
    /// level whose next level needs a main base level no higher than the current one, while
    /// allCostFirst counts them all. For example, three walls at 100 with one maxed give 200 final
    /// and 300 in all. The icon takes the first wall's resource.
    /// </summary>
    private void updateDataUpgradeWalls()
    {
        List<Wall> _wallsSelected = Singleton<TouchController>.Instance.getTouchOnBattleMapEntity().getWallsSelection().getWallsSelected();

        var symbolToShow = transform.Find("ButtonPriceBG/ButtonPriceText/Symbol").GetComponent<Image>();
        transform.Find("ButtonPriceBG").gameObject.SetActive(true);

        EResource res = _wallsSelected[0].getCommonModel().getResourceCost();
        // Used when no counted wall has a second cost; because the loop runs backwards, the
        // lowest-index counted wall with a second cost decides the final value.
        EResource res2 = EResource.STONES;
        symbolToShow.sprite = getResourceSprite(res);
        int allCostFirst = 0;
        int finalCostFirst = 0;
        int finalCostSecond = 0;

        var mainBaseLevel = Singleton<BuildingManager>.Instance.getMainBaseLevel();

        for (int i = _wallsSelected.Count - 1; i >= 0; --i)
        {
            allCostFirst += _wallsSelected[i].getCommonModel().getUpgradeCost();

            if (_wallsSelected[i].getCommonModel().getLastLevel().getLevel() != _wallsSelected[i].getCommonModel().getLevel()
                && _wallsSelected[i].getCommonModel().getNextLevel().getTHLevel() <= mainBaseLevel)
            {
                finalCostFirst += _wallsSelected[i].getCommonModel().getUpgradeCost();

                finalCostSecond += _wallsSelected[i].getCommonModel().getUpgradeCost2();
                if (_wallsSelected[i].getCommonModel().getUpgradeCost2() > 0)
                {
                    res2 = _wallsSelected[i].getCommonModel().getResourceCost2();
                }
            }
        }

        // When no selected wall can upgrade, it falls back to the full sum so the button still
        // shows a number; with all three walls above maxed, 0 becomes 300.
        if (finalCostFirst <= 0)
        {
            finalCostFirst = allCostFirst;
        }

        if (!Singleton<Requirements>.Instance.haveEnoughResource(res, finalCostFirst))
        {
            _text.color = Color.red;
        }
        else
        {
            _text.color = Color.white;
        }

        _text.text = finalCostFirst.ToString();
        // Points at updateDataUpgradeButton, which routes back here while more than one wall stays
        // selected.
        _lastUpdateData = delegate (BattleMapGameEntity entity2) { updateDataUpgradeButton(entity2); };
        addResourceListener(res);

        if (finalCostSecond > 0)
        {
            if (!_text2.gameObject.activeSelf)
            {
                _text2.gameObject.SetActive(true);
            }
            symbolToShow = transform.Find("ButtonPriceBG/ButtonPriceText2/Symbol").GetComponent<Image>();

            symbolToShow.sprite = getResourceSprite(res2);

            if (!Singleton<Requirements>.Instance.haveEnoughResource(res2, finalCostSecond))
            {
                _text2.color = Color.red;
            }
            else
            {
                _text2.color = Color.white;
            }

            _text2.text = finalCostSecond.ToString();
            addResourceListener(res);
        }
        else
        {
            if (_text2.gameObject.activeSelf)
            {
                _text2.gameObject.SetActive(false);
            }
        }

    }

    /// <summary>
    /// Uses getCost rather than the upgrade cost, priced in the same getResourceCost resource.
    /// </summary>
    private void updateDataRemoveButton(BattleMapGameEntity entity)
    {
        var symbolToShow = transform.Find("ButtonPriceBG/ButtonPriceText/Symbol").GetComponent<Image>();
        transform.Find("ButtonPriceBG").gameObject.SetActive(true);

        EResource res = entity.getCommonModel().getResourceCost();
        int amount = entity.getCommonModel().getCost();

        symbolToShow.sprite = getResourceSprite(res);

        if (!Singleton<Requirements>.Instance.haveEnoughResource(res, amount))
        {
            _text.color = Color.red;
        }
        else
        {
            _text.color = Color.white;
        }

        _text.text = amount.ToString();
        _lastUpdateData = delegate (BattleMapGameEntity entity2) { updateDataRemoveButton(entity2); };
        addResourceListener(res);
    }

    /// <summary>
    /// Acts only while the entity is upgrading, removing, creating or repairing; otherwise the text
    /// and the panel stay as they were.
    /// </summary>
    private void updateDataFinishNowButton(BattleMapGameEntity entity)
    {
        Image symbolToShow = transform.Find("ButtonPriceBG/ButtonPriceText/Symbol").GetComponent<Image>();

        if (entity.getController().isUpgrading() || entity.getController().isRemoving() || entity.getController().isCreating() || entity.getController().isRepairing())
        {
            _methodToUpdateAmount = new UpdateAmount(entity.getController().getCostToFinishNow);

            symbolToShow.sprite = getResourceSprite(EResource.GEMS);
            _text.color = Color.white;

            // Draws at once, because the repeating call first fires after one second.
            updateButtonAmountForFinishNow();

            InvokeRepeating("updateButtonAmountForFinishNow", 1f, 1f);
        }
    }

    private void updateDataFinishAllButton(BattleMapGameEntity entity)
    {
    }

    /// <summary>
    /// Polls every 0.1 s from now; only CancelInvoke in hideButton, OnDestroy or the clan check
    /// stops it.
    /// </summary>
    private void updateDataCollectButton(BattleMapGameEntity entity)
    {
        InvokeRepeating("updateButtonForCollect", 0, 0.1f);
    }

    /// <summary>
    /// The entity must be a DefenseArmy. TrainingResource is upper-cased and parsed as an EResource
    /// name, so "stones" becomes STONES, and Enum.Parse throws on a string that matches no name.
    /// </summary>
    private void updateDataReviveButton(BattleMapGameEntity entity)
    {
        var symbolToShow = transform.Find("ButtonPriceBG/ButtonPriceText/Symbol").GetComponent<Image>();
        transform.Find("ButtonPriceBG").gameObject.SetActive(true);

        UnitModel model = ((DefenseArmy)entity).getUnitModel();
        EResource res = (EResource)Enum.Parse(typeof(EResource), (model.TrainingResource).ToUpper());
        int amount = model.TrainingCost;

        symbolToShow.sprite = getResourceSprite(res);

        if (!Singleton<Requirements>.Instance.haveEnoughResource(res, amount))
        {
            _text.color = Color.red;
        }
        else
        {
            _text.color = Color.white;
        }

        _text.text = amount.ToString();
        _lastUpdateData = delegate (BattleMapGameEntity entity2) { updateDataReviveButton(entity2); };
        addResourceListener(res);
    }

    private Sprite getResourceSprite(EResource res)
    {
        return ResourceModel.getResourceIcon(res);
    }

    /// <summary>
    /// _bmEntity must be a BuildingResource; the button is enabled and white while the collector
    /// holds at least 1, otherwise grey and not interactable.
    /// </summary>
    private void updateButtonForCollect()
    {
        if (((BuildingResource)_bmEntity).getCollector().getAmount() >= 1)
        {
            _button.interactable = true;
            _button.GetComponent<Image>().color = Color.white;
        }
        else
        {
            _button.GetComponent<Image>().color = Color.grey;
            _button.interactable = false;
        }
    }

    /// <summary>
    /// Runs only after updateDataFinishNowButton has set the delegate.
    /// </summary>
    private void updateButtonAmountForFinishNow()
    {
        _text.text = _methodToUpdateAmount().ToString();
    }

    private void updateButtonAmountForFinishAll()
    {
    }

    /// <summary>
    /// Only the first call registers; later calls, such as the second cost line or redraws from the
    /// handler, are ignored until removeResourceListener runs, so one change gives one redraw.
    /// </summary>
    private void addResourceListener(EResource res)
    {
        if (!_alreadyAddListener)
        {
            _alreadyAddListener = true;
            _lastRes = res;
            Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().addListener(res, onChangeInResource);
        }
    }

    /// <summary>
    /// The null checks let it run while the player data is gone; the flag is cleared either way, so
    /// the next add registers again.
    /// </summary>
    private void removeResourceListener(EResource res)
    {
        if (Singleton<DataPersistent>.Instance != null && Singleton<DataPersistent>.Instance.getMainPlayer() != null && Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM() != null)
        {
            Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().removeListener(res, onChangeInResource);
        }
        _alreadyAddListener = false;
    }

    /// <summary>
    /// The values are ignored; it redraws through the stored updater with the stored entity.
    /// </summary>
    private void onChangeInResource(int current, int max)
    {
        _lastUpdateData(_bmEntity);
    }

    void OnDestroy()
    {
        // All cleanup is skipped while the game is reloading or quitting.
        if (StartGameFlow.reLoading || GameApplication.quitting)
        {
            return;
        }

        CancelInvoke();

        if (Singleton<DataPersistent>.Instance != null && Singleton<DataPersistent>.Instance.getMainPlayer() != null && Singleton<DataPersistent>.Instance.getMainPlayer().getSupportSys() != null)
        {
            Singleton<DataPersistent>.Instance.getMainPlayer().getSupportSys().OnUnitChange -= updataDataSupportButtonListener;
        }

        removeResourceListener(_lastRes);
    }

}
