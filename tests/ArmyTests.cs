using System.Linq;
using System.Text.RegularExpressions;
using GarnoVik;
using GarnoVik.Game;
using UnityEngine;
using Xunit;

/// <summary>The army's jobs (research, mana, spells, training, defense army, support camp, items, chests, honor), played
/// from the start through the host's input lines where the game has a way in, and the rules they rest on.</summary>
public class ArmyTests : GameWorld
{
    const string Buttons = "GUIManager/BuildingsButtons/Buttons/", Dialogs = "GUIManager/BuildingDialogs/";
    const string Lab = Dialogs + "ResearchLabDialog/Dialog/Content/", Barracks = Dialogs + "BarrackDialog/Dialog/Content/";
    const string Upgrade = "click GUIManager/UpgradeDataDialog/Dialog/Footer/Button", Confirm = "click BothGUIManager/ConfirmationDialog/Dialog/Content/";
    const string Accept = Confirm + "OneButton/Button", Yes = Confirm + "TwoButtons/ButtonAccept";
    int mark;

    public ArmyTests(ServerFixture s) : base(s) { }

    // The village loaded, its defense alert closed; what the server prints from here on is this test's.
    void Village()
    {
        StartVillage();
        Assert.True(VillageLoaded());
        Host("frames 5", "click GUIManager/AlertBattleLog/Dialog/Content/OkButton", "frames 15");
        mark = server.Lines().Length;
    }

    string Commands() => server.Lines().Substring(mark);

    // Whether the server got the command from this player since Village(); an argument "#" stands for any number.
    bool Sent(string name, params string[] args)
    {
        string list = string.Join(",", args.Select(a => a == "#" ? "\"\\d+\"" : Regex.Escape("\"" + a + "\"")));
        return Regex.IsMatch(Commands(), $"cmd {name} uid={Client.getClientSingleton().getID()} args=\\[{list}\\]");
    }

    static string Dump(string path) => Host("dump " + path).Replace("\r", "");
    static string Alerts() => Dump("BothGUIManager/AlertMessages");
    internal static Building B(string name) => BattleMap.Instance.getAllBuidings().Cast<Building>().First(b => b.buildingModel.Name == name);
    static Player Me => DataPersistent.Instance.getMainPlayer();
    static ResourceManager Res => Me.getResourceM();

    // "tap X Y" on an entity: the screen point of its centre.
    internal static string Tap(BattleMapGameEntity e)
    {
        Vector3 p = Camera.main.WorldToScreenPoint(e.getCenter());
        return "tap " + (int)p.x + " " + (int)p.y;
    }

    // Moves the clock on, as if seconds had gone by, and runs a few frames.
    static void Wait(double seconds)
    {
        GlobalTimePlanner.Instance.startWithServerTimeSec(GlobalTimePlanner.Instance.nowSec() + seconds);
        PlayerLoop.RunFrames(5);
    }

    // Upgrades the building through its upgrade button and finishes the work now for gems.
    internal static void LevelUp(Building b) => Host(Tap(b), "frames 3", "click " + Buttons + "UpgradeButton", Upgrade, "frames 3", Tap(b), "frames 3",
        "click " + Buttons + "FinishNowButton", Accept, "frames 5");

    // A building bought in the shop (from its category's list), placed where the shop puts it and finished now for gems.
    internal static Building Build(string category, string name)
    {
        Host("click GUIManager/HUD/Buttons/ShopButton", "click GUIManager/GUIShop/" + category + "Category", "click GUIManager/GUIShop/ShopDialog/Scroll/List/" + name,
            "frames 3", "click GUIManager/sharedConstructionButtons/Accept", "frames 3");
        Host(Tap(B(name)), "frames 3", "click " + Buttons + "FinishNowButton", Accept, "frames 5");
        Assert.False(B(name).getController().isCreating());
        return B(name);
    }

    [Fact]
    public void ResearchInTheLabRaisesTheLevelOnTimeOrForGems()
    {
        Village();
        Host(Tap(B("Research Lab")), "frames 3", "click " + Buttons + "ResearchButton", "frames 3", "click " + Lab + "Bot/Scroll/List/Footman", Upgrade, "frames 5");
        Assert.True(Sent("Research", "9", "90000", "2", "330001"));
        Assert.Equal(500, Res.getCurrentValue(EResource.FOOD));
        Assert.Contains("UpgradingUnitText: Footman Level 2", Dump(Lab + "Top"));

        // One research at a time; when the hour is up the footman is level 2, and its level 3 needs a level 2 lab.
        Host("click " + Lab + "Bot/Scroll/List/Archer", Upgrade, "frames 3");
        Assert.Contains("The laboratory is already researching!", Alerts());
        Wait(3600);
        Assert.Equal(2, Me.getReserachInfo().getLevel(TID.TID_FOOTMAN));
        Host("click GUIManager/UpgradeDataDialog/Dialog/CloseButton", "click " + Dialogs + "ResearchLabDialog/Dialog/CloseButton",
            Tap(B("Research Lab")), "frames 3", "click " + Buttons + "ResearchButton", "frames 2");
        Assert.Contains("LevelReq: Requires laboratory level 2", Dump(Lab + "Bot/Scroll/List/Footman"));

        // A spell: 750 food with 500 held, so the rest is bought with gems first; then it is finished now for gems.
        int gems = Res.getCurrentValue(EResource.GEMS);
        Host("click " + Lab + "Bot/Scroll/List/Heal", Upgrade, "frames 2", Accept, "frames 3");
        Assert.True(Sent("BuyResources", ResourceManager.EResourceToTID(EResource.FOOD).ToStringAsInt(), "250"));
        Assert.True(Sent("Research", "9", "30001", "2", "330002"));
        Host("click " + Lab + "Top/Production/FinishNowButton", Accept, "frames 5");
        Assert.Equal(2, Me.getReserachInfo().getLevel(TID.TID_SPELL_HEAL));
        Assert.True(Res.getCurrentValue(EResource.GEMS) < gems);
        Assert.True(Sent("FinishNowResearch", "9", "30001", "2", "330002"));
    }

    [Fact]
    public void ResearchNeedsItsCostAndWaitsWhileTheLabIsUpgraded()
    {
        Village();
        var lab = (ResearchLab)B("Research Lab");
        Assert.True(lab.canResearchSomething());
        Res.setCurrentValue(EResource.FOOD, 499);
        Assert.False(lab.canResearchSomething());
        Res.setCurrentValue(EResource.FOOD, 1000);

        lab.startResearch(UnitModel.getByTID(TID.TID_ARCHER, 1));
        Assert.Equal(400, Res.getCurrentValue(EResource.FOOD));
        // The lab's upgrade costs its 5000 food while it researches too, and a cancel gives half of it back.
        Res.setMaxValue(EResource.FOOD, 5400);
        Res.setCurrentValue(EResource.FOOD, 5400);
        lab.getController().beginUpgrade(false, false);
        Assert.Equal(400, Res.getCurrentValue(EResource.FOOD));
        lab.getController().cancelUpgrade();
        Assert.Equal(2900, Res.getCurrentValue(EResource.FOOD));
        lab.getController().beginUpgrade(false, false);
        Assert.True(lab.isResearchingPaused());
        Wait(3600);
        Assert.Equal(1, Me.getReserachInfo().getLevel(TID.TID_ARCHER));
        lab.getController().finishNow();
        Assert.True(lab.isResearchingOn());
        Assert.InRange(GlobalTimePlanner.Instance.findTimePlanner(lab.getID()).remainingTotalTimeSec, 3590, 3600);
        Wait(3600);
        Assert.Equal(2, Me.getReserachInfo().getLevel(TID.TID_ARCHER));

        // A research of neither a unit nor a spell, finished now.
        lab.startResearch(ResearchesMiscModel.getByTID((TID)330010, 1));
        lab.finishResearch(true);
        Assert.Equal(2, Me.getReserachInfo().getLevel((TID)330010));
        Assert.False(lab.hasSomethingToResearch());
    }

    [Fact]
    public void BarrackTrainsQueuedUnitsIntoTheArmy()
    {
        Village();
        string footman = "click " + Barracks + "Units/Unit Footman";
        Host(Tap(B("Barrack")), "frames 3", "click " + Buttons + "BarrackTroopsButton", "frames 3", footman, footman, footman, "click " + Barracks + "Units/Unit Archer", "frames 2");
        Assert.Contains("Requires barrack level 2", Alerts());
        Assert.Contains("Amount: x3", Dump(Barracks + "Queue"));
        Assert.Equal(925, Res.getCurrentValue(EResource.FOOD));
        Assert.True(Sent("TrainUnit", "7", "#", "90000", "1"));

        // One taken back (its cost too), one trained on time, the last one finished now for gems: the army grows by two.
        Host("click " + Barracks + "Queue/List/Unit Footman/Remove", "frames 3");
        Assert.Contains("Amount: x2", Dump(Barracks + "Queue"));
        Assert.Equal(950, Res.getCurrentValue(EResource.FOOD));
        Assert.True(Sent("CancelUnitProduction", "7", "#"));
        Wait(20);
        Assert.Equal(11, Res.getCurrentValue(EResource.POBLATION));
        Host("click " + Barracks + "Queue/FinishButton", "frames 3");
        Assert.Equal(12, Res.getCurrentValue(EResource.POBLATION));
        Assert.DoesNotContain("Unit Footman", Dump(Barracks + "Queue"));
        Assert.True(Sent("FinishNowTrainUnit", "7"));
    }

    [Fact]
    public void TrainingStopsAtTheBarracksCapacityTheCostAndTheCampsRoom()
    {
        Village();
        var barrack = (Barrack)B("Barrack");
        var footman = Barrack.researchedModel(TID.TID_FOOTMAN);
        for (int i = 0; i < 20; i++) Assert.True(barrack.trainUnit(TID.TID_FOOTMAN));
        Assert.Equal(TID.TID_TEXT_BARRACK_CAPACITY_FULL, barrack.whyCannotTrain(footman));
        Assert.Equal(20 * 20, barrack.getRemainingSec(), 0);
        Assert.Equal(1000 - 20 * 25, Res.getCurrentValue(EResource.FOOD));

        // The camps hold 20 and 10 are there: ten join, finished now for the gems of ten (or on time), the rest wait in the
        // barrack for room.
        Assert.Equal(Res.gemsForTime(200), barrack.getGemsToFinishNow());
        barrack.finishNow();
        Wait(400);
        Assert.Equal(20, Res.getCurrentValue(EResource.POBLATION));
        Assert.Equal(10, barrack.getProduction().getUnitsLeft());
        Assert.Equal(0, barrack.getGemsToFinishNow());
        Assert.True(barrack.cancelUnit(TID.TID_FOOTMAN));
        Assert.Equal(9, barrack.getProduction().getUnitsLeft());
        Res.setCurrentValue(EResource.FOOD, 0);
        Assert.Equal(TID.TID_BUY_MISSING_RESOURCE, barrack.whyCannotTrain(footman));
    }

    [Fact]
    public void TheSpellHouseDialogBrewsManaForGoldOnTimeOrAtOnceForGems()
    {
        Village();
        const string Mana = Dialogs + "SpellDialog/Dialog/Content/Mana/";
        var house = (SpellHouse)B("Spell House");                      // the starting village's mana storage holds 20
        Host(Tap(house), "frames 3", "click " + Buttons + "SpellsButton", "click " + Mana + "RechargeButton", "frames 2");
        Assert.Equal(1000 - 20 * 10, Res.getCurrentValue(EResource.GOLD));
        Assert.Contains("Amount: 20", Dump(Mana + "Production"));
        Host("click " + Mana + "Production/RemoveButton");
        Assert.Equal(810, Res.getCurrentValue(EResource.GOLD));
        Wait(6);
        Assert.Equal(1, Res.getCurrentValue(EResource.MANA));
        Host("click " + Mana + "Production/FinishNowButton", Accept, "frames 3");
        Assert.Equal(19, Res.getCurrentValue(EResource.MANA));
        Assert.Equal(19, ((BuildingResource)B("Mana Storage")).getCollector().getAmount());   // all of it: the town hall has no mana room
        Assert.Contains("NoProduction: No mana recharging", Dump(Mana + "NoProduction"));

        // The last mana costs 10 gold: with 4 held, the rest is bought with gems first.
        Res.setCurrentValue(EResource.GOLD, 4);
        Host("click " + Mana + "RechargeButton", "frames 2", Accept, "frames 3");
        Assert.Equal(0, Res.getCurrentValue(EResource.GOLD));
        Assert.True(UnitProductionManager.Instance.isProductionOn(house.getID()));
        Host("click " + Mana + "RechargeButton", "frames 2");
        Assert.Contains("Mana is full or already recharging", Alerts());
        Assert.True(Sent("TrainMana", "10") && Sent("CancelManaProduction", "10", "1") && Sent("FinishNowTrainMana", "10")
            && Sent("BuyResources", ResourceManager.EResourceToTID(EResource.GOLD).ToStringAsInt(), "6"));
    }

    [Fact]
    public void SharedSpellsKeepOneSpellOfAKindOnAnEntity()
    {
        var shared = new SharedSpells();
        Spell Rage() { var s = PlayerLoop.Placeholder("Rage").AddComponent<RageSpell>(); s.spellModel = SpellModel.getByTID(TID.TID_SPELL_EMPOWER, 1); return s; }
        Spell first = Rage(), second = Rage();
        Assert.Null(shared.findSpellEqualAffectOnEntity(first, 7));
        shared.applyEffectOnEntity(first, 7);
        Assert.Same(first, shared.findSpellEqualAffectOnEntity(second, 7));
        Assert.True(shared.overrideEffectFromEntity(second, 7));
        Assert.Same(second, shared.findSpellEqualAffectOnEntity(first, 7));
        Assert.True(shared.removeEffectFromEntity(first, 7));
        Assert.False(shared.removeEffectFromEntity(first, 7));
    }

    [Fact]
    public void DefenseArmyHoldsTheUnitPickedInItsDialog()
    {
        Village();
        const string Units = Dialogs + "DefenseArmyDialog/Dialog/Content/Bot/Scroll/List/";
        var army = (DefenseArmy)B("Defense Army");
        Assert.Equal("Footman", army.getUnitModel().Name);
        Host(Tap(army), "frames 3", "click " + Buttons + "TroopsButton", "frames 3", "click " + Units + "Archer", "click " + Units + "Footman", "frames 2");
        Assert.Contains("This unit is not available yet", Alerts());
        Assert.Contains("This unit is already chosen", Alerts());
        Assert.Contains("Requires level 2", Dump(Units + "Archer"));
        Host("click " + Units + "Footman/InfoButton", "frames 2");
        Assert.Contains("Text: Footman ( Level 1 )", Dump("GUIManager/InfoDataDialog"));
        Host("click GUIManager/InfoDataDialog/Dialog/CloseButton", "click " + Dialogs + "DefenseArmyDialog/Dialog/CloseButton");

        // At level 2 (after the town hall's) archers can be picked: four of them.
        Res.modifyCurrentValue(EResource.EXPERIENCE, 80);
        LevelUp(B("Town Hall"));
        Res.setCurrentValue(EResource.FOOD, 4000);
        LevelUp(army);
        Host(Tap(army), "frames 3", "click " + Buttons + "TroopsButton", "frames 3", "click " + Units + "Archer", "frames 3");
        Assert.Equal("Archer", army.getUnitModel().Name);
        Assert.Equal(4, army.getSquad().Count);
        Assert.Contains("AlreadyChoosen", Dump(Units + "Archer"));
        Assert.True(Sent("ChangeDefenseArmyTid", army.getID().ToString(), "90001"));
    }

    [Fact]
    public void SupportCampSendsTroopsBackAndAsksTheClanForMore()
    {
        Village();
        var camp = (SupportArmy)Build("Defense", "Support Camp");
        // Troops that clan mates sent arrive (what their caravan's arrival does): three footmen and an archer.
        var troops = new UnitProfiles();
        troops.addUnits(TID.TID_FOOTMAN, 1, 3);
        troops.addUnits(TID.TID_ARCHER, 2, 1);
        Me.getSupportSys().instantiateUnit(troops);
        Assert.Equal(4, camp.getSquad().Count);

        const string Camp = "GUIManager/SupportCampDataDialog/Dialog/Content/Bot/ArmyCamp/";
        Host(Tap(camp), "frames 3", "click " + Buttons + "SupportInfoButton", "frames 3");
        Assert.Contains("TID_FOOTMAN\n      Remove\n      AmountText: X3", Dump(Camp + "Scroll"));
        Host("click " + Camp + "Scroll/List/TID_FOOTMAN/Remove", "click " + Camp + "Scroll/List/TID_FOOTMAN/Remove", "frames 2");
        Assert.Contains("RemoveText: Troops: 2/10", Dump(Camp + "RemoveUnit"));
        Host("click " + Camp + "RemoveUnit/OkButton", Yes, "frames 5");
        Assert.Equal(2, camp.getSquad().Count);
        Assert.Equal(2, Me.getSupportSys().getHousingSpaceAllUnits());
        Assert.Contains("AmountText: X1", Dump(Camp + "Scroll"));
        Assert.True(Sent("KickOutSupportUnits", $"[{{\\\"i\\\":\\\"{camp.getID()}\\\",\\\"u\\\":[{{\\\"t\\\":\\\"90000\\\",\\\"l\\\":1,\\\"c\\\":2}}]}}]"));

        // Asking for troops needs a clan: refused before joining one, sent to the clan chat after.
        string ask = "click " + Buttons + "SupportButton", search = "ClanDialog/Dialog/Content/SearchClanTab/";
        Host("click GUIManager/SupportCampDataDialog/Dialog/CloseButton", Tap(camp), "frames 3", ask, "frames 2");
        Assert.Contains("Join a clan to request troops", Alerts());
        Host("click ClanButton", "type " + search + "Top/SearchInput wolves", "click " + search + "Top/SearchButton");
        Assert.True(RunUntil(() => GameObject.Find(search + "Bot/Scroll/Content/Clan0")?.GetComponent<GUIClanInfoElement>().getClanInfo() != null));
        Host("click " + search + "Bot/Scroll/Content/Clan0", "frames 10", "click ClanDialog/Dialog/Content/ClanInfoTab/Top/Data/DescAndButtons/JoinButton");
        Assert.True(RunUntil(() => Me.getClanSys().hasClan()));
        Host("click ClanDialog/Dialog/CloseButton", Tap(camp), "frames 3", ask, "frames 2");
        Assert.Contains("Troop request sent", Alerts());
        Assert.True(RunUntil(() => Commands().Contains("io ClanChatMessage uid=" + Client.getClientSingleton().getID())));
    }

    [Fact]
    public void ActiveItemsAreListedShownAndThrownAway()
    {
        Village();
        const string Active = "GUIManager/ActiveItemDialog/Dialog/Content/", Row = Active + "BotPanel/units/Category/Scroll/List/_prefabInventoryItemActive(Clone)/";
        Host("click GUIManager/ActiveItemsButton", "frames 3");
        Assert.Contains("Name: Savages", Dump(Active + "BotPanel"));
        Assert.Contains("amount: 0/10", Dump(Active + "TopPanel"));
        Host("click " + Row + "InfoButton", "frames 3");
        Assert.Contains("Text: Savage ( Level 1 )", Dump("GUIManager/InfoDataDialog"));
        Host("click GUIManager/InfoDataDialog/Dialog/CloseButton", "click " + Row + "RemoveButton", "frames 2");
        Assert.Contains("Do you want to delete this item?", Dump("BothGUIManager/ConfirmationDialog"));
        Host(Yes, "frames 3");
        Assert.DoesNotContain("Savages", Dump(Active + "BotPanel"));
        Assert.Empty(Me.getItemInventory().getAllActiveItems()[EItemCategory.UNITS].getActiveItems());

        // An item's behaviour is the class its model names: these name none, so they do nothing and cannot be used.
        var item = new ItemFactory().createNewItem(3, 0, TID.TID_ITEM_SPIDERS, 1);
        Assert.IsType<ItemBehaviorEmpty>(item.getBehavior());
        Assert.True(Me.getItemInventory().addNewItemToList(item, true));
        Assert.False(Me.getItemInventory().useItem(item));
    }

    [Fact]
    public void ChestSpinsToItsPrizeWhichTakesTheChestsSlot()
    {
        Village();
        const string Items = "GUIManager/ItemDialog/Dialog/", Slot0 = Items + "Content/Inventory/Scroll/List/Slot0";
        Host("click GUIManager/HUD/Buttons/InventoryButton", "frames 3");
        Assert.Contains("Name: Units Chest", Dump(Slot0));
        Host("click " + Slot0, "click " + Items + "Content/Selected/UseButton", "frames 3");
        Assert.Contains("SlotMachine", Dump("GUIManager/ItemDialog"));
        Assert.True(Sent("OpenItem", "1"));
        var prize = Me.getItemInventory().getItemAtPos(0);
        Assert.Contains(prize.getTID(), new[] { TID.TID_ITEM_SAVAGES, TID.TID_ITEM_SPIDERS });
        Assert.Equal(1, prize.getID());

        // The reel stops on the prize after five seconds, and a second later the prize is shown.
        Assert.True(RunUntil(() => Dump(Items + "ChestItemInfo").Contains("TextName: " + prize.getName()), 250));
        Assert.DoesNotContain("SlotMachine", Dump("GUIManager/ItemDialog"));
        Assert.Contains("Name: " + prize.getName(), Dump(Slot0));
        Host("click " + Items + "ChestItemInfo/OkButton", "click " + Items + "Content/Selected/UseButton", "frames 2");
        Assert.Contains("This item cannot be used now", Alerts());
    }

    [Fact]
    public void ChestDrawsItsItemsByTheirWeights()
    {
        var chest = ChestModel.getByTID(TID.TID_CHEST_UNITS, 1);
        var prob = new ChestProb();
        Assert.Equal(TID.TID_ITEM_SAVAGES, prob.getBestItemModel(chest, ChestProb.ProbType.Choosen).TID);
        UnityEngine.Random.InitState(1);
        int savages = Enumerable.Range(0, 2000).Count(_ => prob.getBestItemModel(chest, ChestProb.ProbType.Random).TID == TID.TID_ITEM_SAVAGES);
        Assert.InRange(savages, 1300, 1500); // weights 70 and 30
        Assert.Null(prob.getBestItemModel(ChestModel.getByTID(TID.TID_TREASURE_CHEST_SMALL, 1), ChestProb.ProbType.Random));
    }

    [Fact]
    public void HonorPayoutRowsShowTheirRanksAndHonor()
    {
        // The payout dialog that lists the rows is not in the game's code: the rows, as it would fill them.
        var rows = HonorPayoutModel.getAllExcelRows().Select(m =>
        {
            var row = PlayerLoop.Placeholder(m.Name).AddComponent<GUIHonorPayoutInfo>();
            row.init(m);
            return row.transform;
        }).ToList();
        string Text(Transform row, string part) => row.Find(part).GetComponent<TMPro.TextMeshProUGUI>().text;
        Assert.Equal(new[] { "1 500", "2-3 300", "4-10 100" }, rows.Select(r => Text(r, "Pos") + " " + Text(r, "HonorAmount")));
        rows[1].GetComponent<GUIHonorPayoutInfo>().updateData(true);
        Assert.Equal(Color.gray, rows[1].Find("BG").GetComponent<UnityEngine.UI.Image>().color);
    }
}
