/*
 * Shows and drives the spell house dialog. Awake finds the mana widgets and builds one clickable
 * book row for each first-level spell model that has ShowInResearchLab set. updateData binds the
 * dialog to a SpellHouse, hooks the house's and UnitProductionManager's events, and calls refresh,
 * which rewrites every text from the production state, the house's SpellSys and the main player's
 * SpellEquipped. The recharge is a production in UnitProductionManager keyed by the house ID, and
 * Update re-reads its countdown every frame while the dialog is visible. Each click handler
 * changes SpellEquipped or the production and then calls refresh; _pickedSlot carries the first
 * click of a swap from one clickInSlot call to the next.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using GarnoVik.Game;

/// <summary>
/// The spell house's dialog. Mana (Dialog/Content/Mana): the running recharge (Production: the mana
/// still to come, the time left, RemoveButton to take one back, FinishNowButton with its gems) or
/// NoProduction's text, and RechargeButton (its Cost in gold) to recharge all the missing mana. The
/// spell book (Dialog/Content/Book/List/&lt;spell name&gt;): a row per spell, with its level when the
/// house's SpellSys holds it, else the town hall level it requires; a click puts it in the first free
/// slot. Spells for battle (Dialog/Content/Battle/Slot0..3): a click on a spell's slot picks it ("> "),
/// a click on another slot then swaps the two; a slot's Remove child empties it.
/// </summary>
public class GUISpellDialog : GUIBuildingDialog
{
    private SpellHouse _spellHouse;
    private GameObject _production;
    private GameObject _noProduction;
    private TextMeshProUGUI _amountText;
    private TextMeshProUGUI _timeText;
    private TextMeshProUGUI _finishNowCost;
    private TextMeshProUGUI _rechargeCost;
    /// <summary>
    /// Filled once in Awake, keyed by spell TID; refresh rewrites each row's text but never adds or
    /// removes rows.
    /// </summary>
    private readonly Dictionary<TID, TextMeshProUGUI> _book = new Dictionary<TID, TextMeshProUGUI>();
    /// <summary>
    /// One label per battle slot, where the index is the position passed to SpellEquipped; Awake
    /// expects children named Slot0 up to Slot(length - 1).
    /// </summary>
    private readonly TextMeshProUGUI[] _slots = new TextMeshProUGUI[SpellEquipped.MAX_SPELLS_EQUIPPED];
    /// <summary>
    /// The slot picked by the first click of a swap, or -1 when none is picked; updateData, a swap
    /// and a removal all reset it.
    /// </summary>
    private int _pickedSlot = -1;

    protected override void Awake()
    {
        base.Awake();
        _production = transform.Find("Dialog/Content/Mana/Production").gameObject;
        _noProduction = transform.Find("Dialog/Content/Mana/NoProduction").gameObject;
        // Set once here, since this text never depends on the house.
        _noProduction.GetComponent<TextMeshProUGUI>().text = TextModel.findByNameAndReplaceLbs(TID.TID_SPELL_HOUSE_DIALOG_NO_MANA_RECHARGING);
        _amountText = _production.transform.Find("Amount").GetComponent<TextMeshProUGUI>();
        _timeText = _production.transform.Find("Time").GetComponent<TextMeshProUGUI>();
        _finishNowCost = _production.transform.Find("FinishNowButton/Cost").GetComponent<TextMeshProUGUI>();
        _rechargeCost = transform.Find("Dialog/Content/Mana/RechargeButton/Cost").GetComponent<TextMeshProUGUI>();
        transform.Find("Dialog/Content/Book/Title").GetComponent<TextMeshProUGUI>().text = TextModel.findByNameAndReplaceLbs(TID.TID_TEXT_SPELL_SPELL_BOOK);
        transform.Find("Dialog/Content/Battle/Title").GetComponent<TextMeshProUGUI>().text = TextModel.findByNameAndReplaceLbs(TID.TID_TEXT_SPELL_SPELLS_FOR_BATTLE);
        Transform list = transform.Find("Dialog/Content/Book/List");
        // Only first-level rows are read, so each spell gets one row however many level rows its
        // model has.
        foreach (SpellModel model in BaseModel<SpellModel>.getAllExcelRowsFirstLevel())
        {
            if (model.ShowInResearchLab)
            {
                GameObject go = new GameObject(model.Name);
                go.transform.SetParent(list, false);
                // Copied into a local so that each row's listener passes its own spell's TID.
                TID tid = model.TID;
                go.AddComponent<Button>().onClick.AddListener(() => clickInSpell(tid));
                // The row's label is a text component on the same new object; only refresh fills
                // it.
                _book[tid] = go.AddComponent<TextMeshProUGUI>();
            }
        }
        for (int i = 0; i < _slots.Length; i++)
        {
            // A missing Slot child makes Find return null, and the GetComponent call then throws.
            _slots[i] = transform.Find("Dialog/Content/Battle/Slot" + i).GetComponent<TextMeshProUGUI>();
        }
    }

    public override void updateData(BattleMapGameEntity entity)
    {
        base.updateData(entity);
        // The cast throws for any entity that is not a SpellHouse.
        _spellHouse = (SpellHouse)entity;
        if (_headerText != null)
        {
            _headerText.text = TextModel.findByNameAndReplaceLbs(_spellHouse.buildingModel.NameTID);
        }
        // The house asks its listeners to stop as its scene unloads, and to start again as the village loads.
        _spellHouse.OnRegisterListenersHandler -= registerListeners;
        // Each -= before its += keeps a single subscription when the dialog is shown again for the
        // same house.
        _spellHouse.OnRegisterListenersHandler += registerListeners;
        _spellHouse.OnUnRegisterListenersHandler -= unRegisterListeners;
        _spellHouse.OnUnRegisterListenersHandler += unRegisterListeners;
        // The house's event fires only on later loads, so the production events are hooked here
        // for this showing.
        registerListeners();
        // The book holds the spells that the town hall's level unlocks.
        _spellHouse.getSpellSys().checkNewSpells();
        // Any pick left over from an earlier showing is dropped.
        _pickedSlot = -1;
        refresh();
    }

    private void registerListeners()
    {
        // Unsubscribing first keeps one subscription per event, since both updateData and the
        // house's event call this method.
        unRegisterListeners();
        Singleton<UnitProductionManager>.Instance.OnProduceAUnit += onProduceAUnit;
        Singleton<UnitProductionManager>.Instance.OnFinishAnyProduction += onFinishProduction;
    }

    private void unRegisterListeners()
    {
        Singleton<UnitProductionManager>.Instance.OnProduceAUnit -= onProduceAUnit;
        Singleton<UnitProductionManager>.Instance.OnFinishAnyProduction -= onFinishProduction;
    }

    private void onProduceAUnit(int buildingID, TID tid, int level, int unitID)
    {
        // A unit produced by any building takes the same building-ID check; that check never reads
        // the production, so null is passed.
        onFinishProduction(buildingID, null);
    }

    private void onFinishProduction(int buildingID, Productions.Production production)
    {
        // The events fire for every building, so only this house's ID triggers a refresh;
        // _spellHouse stays null until the first updateData.
        if (_spellHouse != null && _spellHouse.isMyID(buildingID))
        {
            refresh();
        }
    }

    private void refresh()
    {
        // Whether a production exists for this house's ID decides which of the two mana panels is
        // shown.
        bool recharging = Singleton<UnitProductionManager>.Instance.isProductionOn(_spellHouse.getID());
        _production.SetActive(recharging);
        _noProduction.SetActive(!recharging);
        // Written even while a recharge runs; a house with no missing mana shows 0.
        _rechargeCost.text = getRechargeCost().ToString();
        // updateTime writes nothing when there is no ResourceProduction, and the Production panel
        // is hidden in that case.
        updateTime();

        Player player = Singleton<DataPersistent>.Instance.getMainPlayer();
        SpellEquipped equipped = player.getSpellEquipped();
        List<SpellInfo> unlocked = _spellHouse.getSpellSys().getAllSpellsInfo();
        foreach (KeyValuePair<TID, TextMeshProUGUI> row in _book)
        {
            SpellModel model = BaseModel<SpellModel>.getByTID(row.Key);
            string text = TextModel.findByNameAndReplaceLbs(model.NameTID) + " ";
            // A spell counts as unlocked when the house's SpellSys lists its TID; a locked row
            // shows SpellHouseLevel in place of <level>.
            if (!unlocked.Exists(s => s.getTID() == row.Key))
            {
                text += TextModel.findByNameAndReplaceLbs(TID.TID_TEXT_SPELL_LEVEL_REQUIRED, new KeyValuePair<string, string>("<level>", model.SpellHouseLevel.ToString()));
            }
            else
            {
                // The level the spell is cast at in battle (PrepareForBattle reads the same).
                text += TextModel.findByNameAndReplaceLbs(TID.TID_WORD_LEVEL) + " " + player.getReserachInfo().getLevel(row.Key);
                if (equipped.isEquipped(row.Key))
                {
                    text += " " + TextModel.findByNameAndReplaceLbs(TID.TID_TEXT_SPELL_SPELL_IN_USE);
                }
            }
            row.Value.text = text;
        }
        for (int i = 0; i < _slots.Length; i++)
        {
            TID tid = equipped.getSpellByPos(i);
            // Only a non-empty slot can be picked (see clickInSlot), so an empty slot (TID_NONE)
            // shows an empty text and a picked one shows "> " before the spell's name.
            _slots[i].text = (i == _pickedSlot ? "> " : "") + (tid == TID.TID_NONE ? "" : TextModel.findByNameAndReplaceLbs(BaseModel<SpellModel>.getByTID(tid).NameTID));
        }
    }

    private void updateTime()
    {
        // Looked up again on every call; no production, or one that is not a ResourceProduction,
        // gives null and leaves the texts as they were.
        Productions.ResourceProduction prod = Singleton<UnitProductionManager>.Instance.getProduction(_spellHouse.getID()) as Productions.ResourceProduction;
        if (prod != null)
        {
            _amountText.text = prod.nResourceUnits.ToString();
            _timeText.text = TimeUtils.getFullTimeString(getRemainingSec(), false);
            _finishNowCost.text = getGemsToFinishNow().ToString();
        }
    }

    private void Update()
    {
        // Runs every frame while the dialog is shown, so the countdown and the gem price follow
        // the clock.
        if (_spellHouse != null && isVisible())
        {
            updateTime();
        }
    }

    private double getRemainingSec()
    {
        Productions.ResourceProduction prod = Singleton<UnitProductionManager>.Instance.getProduction(_spellHouse.getID()) as Productions.ResourceProduction;
        // remainingSec is the time left on the unit in progress, and every other queued unit takes
        // secPerUnit. For example, 3 units with 20 s left and 60 s per unit give 20 + 2 × 60 = 140
        // s.
        return prod == null ? 0 : prod.remainingSec + (prod.nResourceUnits - 1) * prod.secPerUnit;
    }

    private int getGemsToFinishNow()
    {
        // Priced by the player's ResourceManager on the whole remaining time, so the cost falls as
        // the countdown runs.
        return Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().gemsForTime((float)getRemainingSec());
    }

    /// <summary>Recharges all the missing mana for gold; with too little gold, offers the rest for gems.</summary>
    public void clickInRecharge()
    {
        // This method never starts a second recharge, and it refuses when no mana is missing.
        if (_spellHouse.getRemainingMana() <= 0 || Singleton<UnitProductionManager>.Instance.isProductionOn(_spellHouse.getID()))
        {
            Singleton<BothGUIManager>.Instance.showMessage(TID.TID_SPELL_HOUSE_DIALOG_FULL_MANA_OR_RECHARGING, Color.red);
            return;
        }
        if (!_spellHouse.hasEnoughtResource())
        {
            // buyGoldAndRecharge is the callback for covering the shortfall with gems.
            Singleton<BuildingManager>.Instance.notEnoughResource(EResource.GOLD, getRechargeCost(), buyGoldAndRecharge);
            return;
        }
        // The house starts the recharge production; refresh then switches to the Production panel.
        _spellHouse.onProduceButtonHandler();
        refresh();
    }

    private int getRechargeCost()
    {
        // Each missing mana costs ManaTrainingCost gold, and a negative remaining count is clamped
        // to 0. For example, 5 missing at 20 gold each gives 100.
        return Mathf.Max(0, _spellHouse.getRemainingMana()) * _spellHouse.buildingModel.ManaTrainingCost;
    }

    private void buyGoldAndRecharge()
    {
        int cost = getRechargeCost();
        // If the gold storage cannot hold the full cost, the max-storage message is shown and no
        // gems are spent.
        if (!Singleton<Requirements>.Instance.haveEnoughResourceMaximum(EResource.GOLD, cost))
        {
            Singleton<BothGUIManager>.Instance.showMessage(TID.TID_TEXT_UPGRADE_MAX_STORAGE, Color.red);
            return;
        }
        // A failed spend returns before any gold is added.
        if (!_GUIManager.spendGems(Singleton<BuildingManager>.Instance.getGemsByCost(), this))
            return;
        ResourceManager resources = Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM();
        // Only the shortfall is added and reported with BuyResources. For example, with a cost of
        // 100 and 70 gold held, 30 gold is credited, leaving exactly the cost.
        int missing = cost - resources.getCurrentValue(EResource.GOLD);
        resources.modifyCurrentValue(EResource.GOLD, missing);
        Client.sendCmd(CMD.BuyResources, this, ResourceManager.EResourceToTID(EResource.GOLD).ToStringAsInt(), missing.ToString());
        // Re-entering clickInRecharge now finds enough gold and starts the recharge.
        clickInRecharge();
    }

    /// <summary>Takes one mana back out of the recharge (its gold comes back).</summary>
    public void clickInRemove()
    {
        if (Singleton<UnitProductionManager>.Instance.isProductionOn(_spellHouse.getID()))
        {
            // Does nothing when no recharge is running.
            _spellHouse.removeManaToProduction();
            refresh();
        }
    }

    /// <summary>Finishes the recharge now for its gems, after the usual confirmation.</summary>
    public void clickInFinishNow()
    {
        if (!Singleton<UnitProductionManager>.Instance.isProductionOn(_spellHouse.getID()))
            return;
        GUIConfirmationDialogInfo info = new GUIConfirmationDialogInfo();
        info.headerText = TID.TID_RECHARGE_MANA_GEMS_HEADER;
        info.mainText = TID.TID_RECHARGE_MANA_GEMS;
        info.mainTextParameters.Add(new KeyValuePair<string, string>("<numberToUpdate>", getGemsToFinishNow().ToString()));
        // The confirmation re-reads its text and button amount through getGemsToFinishNow while
        // open, since the price falls over time; the parameter added above is only the opening
        // value.
        info.methodUpdateText = getGemsToFinishNow;
        info.buttonAmountMethod = getGemsToFinishNow;
        info.updateText = true;
        info.acceptMethod = acceptFinishNow;
        _GUIManager.showConfirmationDialog(info);
    }

    private void acceptFinishNow()
    {
        // Priced again on acceptance, so the gems spent match the time left at that moment rather
        // than when the dialog opened.
        int gems = getGemsToFinishNow();
        if (_GUIManager.spendGems(gems, this))
        {
            _spellHouse.finishProduction(gems);
            refresh();
        }
    }

    /// <summary>Puts a spell of the book in the first free slot.</summary>
    public void clickInSpell(TID tid)
    {
        SpellEquipped equipped = Singleton<DataPersistent>.Instance.getMainPlayer().getSpellEquipped();
        // A locked spell, one not in the house's SpellSys, is refused with the same level text its
        // book row shows.
        if (!_spellHouse.getSpellSys().getAllSpellsInfo().Exists(s => s.getTID() == tid))
        {
            Singleton<BothGUIManager>.Instance.showMessage(TID.TID_TEXT_SPELL_LEVEL_REQUIRED, Color.red, "<level>", BaseModel<SpellModel>.getByTID(tid).SpellHouseLevel.ToString());
            return;
        }
        // A spell may sit in only one slot.
        if (equipped.isEquipped(tid))
        {
            Singleton<BothGUIManager>.Instance.showMessage(TID.TID_TEXT_SPELL_SPELL_IN_USE, Color.red);
            return;
        }
        // Takes the first empty slot by position; when every slot is full, IndexOf gives -1 and
        // the click does nothing, with no message.
        int free = equipped.getSpells().IndexOf(TID.TID_NONE);
        if (free >= 0)
        {
            equipped.equipSpell(tid, free);
            refresh();
        }
    }

    /// <summary>Picks a slot's spell; with one picked, swaps the two slots.</summary>
    public void clickInSlot(int pos)
    {
        SpellEquipped equipped = Singleton<DataPersistent>.Instance.getMainPlayer().getSpellEquipped();
        // A second click on a different slot swaps the two and clears the pick. For example, pick
        // 0 and then click 2: slots 0 and 2 trade contents, even when 2 was empty.
        if (_pickedSlot >= 0 && _pickedSlot != pos)
        {
            equipped.swapSpellPos(_pickedSlot, pos);
            _pickedSlot = -1;
        }
        else
        {
            // Otherwise the click toggles the pick: with nothing picked, a non-empty slot becomes
            // picked; clicking the picked slot again, or an empty slot, leaves nothing picked.
            _pickedSlot = _pickedSlot < 0 && equipped.getSpellByPos(pos) != TID.TID_NONE ? pos : -1;
        }
        refresh();
    }

    /// <summary>Empties the slot.</summary>
    public void clickInRemoveSpell(int pos)
    {
        SpellEquipped equipped = Singleton<DataPersistent>.Instance.getMainPlayer().getSpellEquipped();
        if (equipped.getSpellByPos(pos) != TID.TID_NONE)
        {
            equipped.unEquipSpell(pos);
            // The pick is cleared, since it may point at the slot just emptied.
            _pickedSlot = -1;
            refresh();
        }
    }

    public override void hide()
    {
        // With the production listeners and the house's hooks removed, a hidden dialog is neither
        // refreshed nor re-hooked by a later village load.
        unRegisterListeners();
        if (_spellHouse != null)
        {
            _spellHouse.OnRegisterListenersHandler -= registerListeners;
            _spellHouse.OnUnRegisterListenersHandler -= unRegisterListeners;
        }
        base.hide();
    }
}
