/*
 * Drives the game through the host's input lines (taps, drags, clicks, frame steps and dumps) from
 * a freshly started village, then checks the game's objects, the dumped GUI text and the commands
 * the server logged. Each test calls Village first, which records where the server's output ends;
 * Sent searches only what follows that mark, so commands printed during start-up never count. The
 * helpers turn screen positions of map entities into input lines. Wait pushes the planner's clock
 * forward so timed jobs end without real waiting. VillageRuleTests checks the same numbers
 * directly on Collector, ResourceManager and the level and gem tables.
 */
using System.Linq;
using GarnoVik;
using UnityEngine;
using Xunit;

/// <summary>The village's jobs, played from the start through the host's input lines, and the rules they rest on.</summary>
public class VillageTests : GameWorld
{
    /// <summary>
    /// Input-line prefixes and paths. Btn is completed with a button's name, and Ok, Yes and Dialog
    /// act on the shared confirmation dialog that the cost, busy-builder and cancel prompts all
    /// use.
    /// </summary>
    const string Btn = "click GUIManager/BuildingsButtons/Buttons/", Ok = "click BothGUIManager/ConfirmationDialog/Dialog/Content/OneButton/Button",
        Yes = "click BothGUIManager/ConfirmationDialog/Dialog/Content/TwoButtons/ButtonAccept", Dialog = "dump BothGUIManager/ConfirmationDialog";
    /// <summary>
    /// Length of the server's output once the village was ready. Village sets it, and Sent and the
    /// check for a second state request after the map trip read it.
    /// </summary>
    int mark;

    public VillageTests(ServerFixture s) : base(s) { }

    // The village loaded and its defense alert closed; what the server prints from here on is this test's.
    void Village()
    {
        StartVillage();
        Assert.True(VillageLoaded());
        // The alert is closed and its frames run before the mark is taken, so none of its output
        // counts as the test's.
        Host("frames 5", "click GUIManager/AlertBattleLog/Dialog/Content/OkButton", "frames 15");
        mark = server.Lines().Length;
    }

    // The commands the server printed since, for this player; e.g. Sent("ClearObstacle", "24").
    string Sent(string cmd, string args = "") => server.Lines().Substring(mark).Contains("cmd " + cmd + " uid=" + Uid + " args=[" + args) ? cmd : "not sent";

    /// <summary>
    /// The main player's ID, as it appears after uid= in each logged command.
    /// </summary>
    static string Uid => DataPersistent.Instance.getMainPlayer().getPlayerInfo().getPlayerID();
    /// <summary>
    /// The first building whose model name matches. First throws when the village has none, so a
    /// wrong name fails the test right here.
    /// </summary>
    static Building B(string name) => BattleMap.Instance.getAllBuidings().Cast<Building>().First(b => b.buildingModel.Name == name);
    static ResourceManager Res => DataPersistent.Instance.getMainPlayer().getResourceM();
    /// <summary>
    /// What a storage holds, read from the collector of the storage cast to BuildingResource. The
    /// collecting test shows it equals the player's total.
    /// </summary>
    static int Store(string storage) => ((BuildingResource)B(storage)).getCollector().getAmount();
    /// <summary>
    /// Looked up anew on each use, so it throws once the stone is gone; the clearing test keeps its
    /// own reference for that reason.
    /// </summary>
    static BattleMapGameEntity Stone => BattleMap.Instance.getEnvEntities().First(e => e.name == "Small Stone");

    // "tap X Y" at an entity's centre on the screen.
    static string Tap(BattleMapGameEntity e)
    {
        // The screen coordinates are cut to whole pixels for the input line.
        Vector3 p = Camera.main.WorldToScreenPoint(e.getCenter());
        return "tap " + (int)p.x + " " + (int)p.y;
    }

    // Selects the entity (a collector with resources waiting collects on the first tap) and clicks one of its buttons.
    static string Button(BattleMapGameEntity e, string button) => Host(Tap(e), "frames 20", Tap(e), "frames 20", Btn + button, "frames 3");

    /// <summary>
    /// Opens the upgrade dialog and confirms with its footer button. When food or builders are
    /// short, the confirmation dialog comes up instead, and callers answer it with Ok.
    /// </summary>
    static void Upgrade(BattleMapGameEntity e) { Button(e, "UpgradeButton"); Host("click GUIManager/UpgradeDataDialog/Dialog/Footer/Button", "frames 20"); }

    // The clock moves on as if seconds had gone by.
    static void Wait(double seconds)
    {
        // The planner restarts from a server time that many seconds ahead, and the five frames let
        // timed jobs see the new time and end. Callers pass one second more than the job's time,
        // e.g. 601 for ten minutes.
        GlobalTimePlanner.Instance.startWithServerTimeSec(GlobalTimePlanner.Instance.nowSec() + seconds);
        PlayerLoop.RunFrames(5);
    }

    // Player level 3 (80 XP), then the town hall's upgrade to level 2 runs its five minutes.
    static void TownHall2()
    {
        // With 30 XP needed for level 2 and 50 more for level 3 (see the level rule test), 80 XP
        // takes a new player to level 3 exactly.
        Res.modifyCurrentValue(EResource.EXPERIENCE, 80);
        Upgrade(B("Town Hall"));
        // 301 s is one past the upgrade's five minutes.
        Wait(301);
    }

    [Fact]
    public void TheShopPlacesABuildingOnAFreeSpotOnlyAndAPreviewCanBeGivenUp()
    {
        Village();
        Host("click GUIManager/HUD/Buttons/ShopButton", "click GUIManager/GUIShop/DefenseCategory");
        // The shop lists one of the two cannons this town hall level allows, so one more can be
        // built.
        Assert.Contains("Amount: 1/2", Host("dump GUIManager/GUIShop/ShopDialog/Scroll/List/Cannon"));
        // Clicking the item puts a preview on the map, and the GUI's current entity is that
        // preview.
        Host("click GUIManager/GUIShop/ShopDialog/Scroll/List/Cannon", "frames 3");
        var cannon = GUIManager.Instance.getCurrentEntity();
        Assert.True(cannon.getController().isPreCreating() && cannon.getController().canBuild());
        // Dragged onto the town hall, the spot is taken and the accept does nothing; back on a free spot it builds.
        Vector3 a = Camera.main.WorldToScreenPoint(cannon.getCenter()), b = Camera.main.WorldToScreenPoint(B("Town Hall").getCenter());
        Host($"drag {(int)a.x} {(int)a.y} {(int)b.x} {(int)b.y}", "click GUIManager/sharedConstructionButtons/Accept", "frames 3");
        // Over the town hall canBuild turns false, and the accept starts nothing.
        Assert.False(cannon.getController().canBuild() || cannon.getController().isCreating());
        Host($"drag {(int)b.x} {(int)b.y} {(int)a.x} {(int)a.y}", "click GUIManager/sharedConstructionButtons/Accept", "frames 20");
        Assert.True(cannon.getController().isCreating());
        // Gold falls from the 1000 the HUD shows to 750, and one of the two builders is taken.
        Assert.Equal((750, 1), (Res.getCurrentValue(EResource.GOLD), Res.getCurrentValue(EResource.BUILDER)));
        // The args begin with the new cannon's ID; Sent matches them as a prefix.
        Assert.Equal("UpgradeBuilding", Sent("UpgradeBuilding", $"\"{cannon.getID()}\",\"10007\",\"1\""));
        Assert.Contains("Time: ", Host("dump GUIManager/UpgradeBar4"));

        // No third cannon at town hall 1; a bomb's preview, given up, goes.
        Host("click GUIManager/HUD/Buttons/ShopButton", "click GUIManager/GUIShop/DefenseCategory", "click GUIManager/GUIShop/ShopDialog/Scroll/List/Cannon");
        Assert.Contains("Upgrade your Town Hall to level 2 first", Host("dump BothGUIManager"));
        Host("click GUIManager/GUIShop/ShopDialog/Scroll/List/Bomb", "frames 3");
        var bomb = GUIManager.Instance.getCurrentEntity();
        Assert.True(bomb is Trap && bomb.getController().isPreCreating());
        Host("click GUIManager/sharedConstructionButtons/Cancel", "frames 3");
        // After the cancel the preview is either destroyed, which Unity's == reports as null, or
        // inactive.
        Assert.True(bomb == null || !bomb.gameObject.activeInHierarchy);
        // The trap count is read after the cancel, so a bomb left on the map would change it.
        Assert.Equal(3, BattleMap.Instance.getAllTraps().Count);
    }

    [Fact]
    public void AnUpgradeShowsItsDialogTakesItsCostAndRaisesTheStorageWhenItsTimeHasRun()
    {
        Village();
        var storage = B("Gold Storage");
        Button(storage, "UpgradeButton");
        string dialog = Host("dump GUIManager/UpgradeDataDialog");
        foreach (string shown in new[] { "Upgrade to level 2?", "Text: 750", "TimeText: 10m", "ExpAmount: 15", "FieldAmount: 1500" })
            Assert.Contains(shown, dialog);
        Host("click GUIManager/UpgradeDataDialog/Dialog/Footer/Button", "frames 3");
        Assert.True(storage.getController().isUpgrading());
        // The cost came out of food. The player's total and the food storage's store both drop to
        // 250 and stay equal.
        Assert.Equal((250, 250), (Res.getCurrentValue(EResource.FOOD), Store("Food Storage")));
        // Sent matches args as a prefix, so this pins the storage's ID, 3, and the four values
        // after it.
        Assert.Equal("UpgradeBuilding", Sent("UpgradeBuilding", "\"3\",\"10004\",\"2\",\"44\",\"96\""));
        // 601 s is one past the dialog's ten minutes.
        Wait(601);
        // Once done, the storage is at level 2, gold capacity is 4000, the 15 XP the dialog
        // promised has been given and the builder is back.
        Assert.Equal((2, 4000, 15, 2), (storage.buildingModel.Level, Res.getMaxValue(EResource.GOLD), Res.getCurrentValue(EResource.EXPERIENCE), Res.getCurrentValue(EResource.BUILDER)));

        // A next level that needs town hall 2: the button only says so.
        Button(B("Archer Tower"), "UpgradeButton");
        Host("click GUIManager/UpgradeDataDialog/Dialog/Footer/Button");
        Assert.Contains("Upgrade your Town Hall to level 2 first", Host("dump BothGUIManager"));
        // The click leaves the tower as it was.
        Assert.False(B("Archer Tower").getController().isUpgrading());
    }

    [Fact]
    public void ATownHallWaitsForThePlayerLevelAndItsNextLevelUnlocksBuildings()
    {
        Village();
        Button(B("Town Hall"), "UpgradeButton");
        // At player level 1 the footer names the level needed instead of starting the upgrade.
        Assert.Contains("FooterText: Requires player level 3", Host("dump GUIManager/UpgradeDataDialog"));
        Host("click GUIManager/UpgradeDataDialog/Dialog/CloseButton");
        TownHall2();
        Assert.Equal(2, BuildingManager.Instance.getMainBaseLevel());
        // Town hall 1 already allows the defense army (the starting village has one): level 2 unlocks no new kind.
        Assert.Equal("not sent", Sent("UnlockBuilding"));
    }

    [Fact]
    public void MissingResourceIsBoughtWithGemsAndMissingGemsLeadToTheShop()
    {
        Village();
        // The storage upgrade takes 750 food and leaves 250, so the barrack's upgrade brings up
        // the not-enough offer.
        Upgrade(B("Gold Storage"));
        Upgrade(B("Barrack"));
        string offer = Host(Dialog);
        Assert.Contains("Not enough FOOD", offer);
        // 4 gems is what the rule test's gemsForResource charges for 750 food, and 750 is the
        // amount in the BuyResources args.
        Assert.Contains("AmountText: 4", offer);
        Host(Ok, "frames 3");
        Assert.True(B("Barrack").getController().isUpgrading());
        // The 4 gems paid leave 96.
        Assert.Equal(96, Res.getCurrentValue(EResource.GEMS));
        Assert.Equal("BuyResources", Sent("BuyResources", "\"60003\",\"750\"]"));

        // Missing gems are not bought with gems, even with the missing number held: 200 gems for the Builder Hut's 250
        // buy none, nothing is placed, the gems dialog leads to the shop.
        Res.setCurrentValue(EResource.GEMS, 200);
        Host("click GUIManager/HUD/Buttons/ShopButton", "click GUIManager/GUIShop/ArmyCategory", "click GUIManager/GUIShop/ShopDialog/Scroll/List/Builder Hut", "frames 3",
            "click GUIManager/sharedConstructionButtons/Accept", "frames 3");
        // AmountText is the missing 50: the 250 needed less the 200 held.
        Assert.Contains("AmountText: 50", Host(Dialog));
        // Ok on the missing-gems dialog opens GemsDialog, and its button opens the shop.
        Host(Ok, "frames 3", "click GUIManager/GemsDialog/Dialog/Button", "frames 3");
        // Carriage returns are stripped so the dump's line breaks match \n on any platform.
        Assert.Contains("Header\n      Text: Treasure", Host("dump GUIManager/GUIShop").Replace("\r", ""));
        // No gem purchase was sent, the gems are untouched and there is still one Builder Hut, so
        // nothing was paid or placed.
        Assert.Equal(("not sent", 200, 1), (Sent("BuyResources", "\"60000\""), Res.getCurrentValue(EResource.GEMS),
            BattleMap.Instance.getAllBuidings().Cast<Building>().Count(b => b.buildingModel.Name == "Builder Hut")));
    }

    [Fact]
    public void GemsFreeABusyBuilderAndFinishAJobNow()
    {
        Village();
        // The two storage upgrades keep both builders busy, so accepting the cannon brings up the
        // busy-builder offer.
        Upgrade(B("Gold Storage"));
        Upgrade(B("Food Storage"));
        Host("click GUIManager/HUD/Buttons/ShopButton", "click GUIManager/GUIShop/DefenseCategory", "click GUIManager/GUIShop/ShopDialog/Scroll/List/Cannon", "frames 3",
            "click GUIManager/sharedConstructionButtons/Accept", "frames 3");
        var cannon = GUIManager.Instance.getCurrentEntity();
        Assert.Contains("All builders are busy. Finish the current job now for 4 gems?", Host(Dialog));
        // Ok finishes the gold storage's job (it reaches level 2), and the cannon starts with the
        // freed builder.
        Host(Ok, "frames 20");
        Assert.Equal(2, B("Gold Storage").buildingModel.Level);
        Assert.True(cannon.getController().isCreating());
        // 3 is the ID the gold storage's UpgradeBuilding carried in the upgrade test.
        Assert.Equal("FinishNowBuilding", Sent("FinishNowBuilding", "\"3\"]"));
        // A minute to build: one gem.
        Assert.Contains("now for 1 gems?", Button(cannon, "FinishNowButton") + Host(Dialog));
        Host(Ok, "frames 20");
        Assert.False(cannon.getController().isCreating());
        // Both prices, 4 and then 1, were paid, leaving 95.
        Assert.Equal(95, Res.getCurrentValue(EResource.GEMS));
    }

    [Fact]
    public void ARepairAskedAfterAWallUpgradeFreesABuilderAndStarts()
    {
        Village();
        Upgrade(B("Gold Storage"));
        Upgrade(B("Food Storage"));
        var walls = BattleMap.Instance.getAllBuidingsByType(TID.TID_BUILDING_WALL);
        // The wall upgrade is asked for while both builders are working on the storages.
        Host("frames 8", Tap(walls[0]), "frames 3", Btn + "ExpandWallSelectionButton", "frames 3", Btn + "UpgradeButton", "frames 11", "tap 640 700", "frames 8");
        var hall = B("Town Hall");
        Button(hall, "RepairTownHallButton");
        Host("click GUIManager/BuildingDialogs/RepairDialog/Dialog/Content/Bot/Button", "frames 3");
        // The repair also meets busy builders; Ok takes the offer and the hall starts repairing.
        Assert.Contains("All builders are busy", Host(Dialog));
        Host(Ok, "frames 20");
        Assert.True(hall.getController().isRepairing());
    }

    [Fact]
    public void AnUpgradeARemovalAndARepairCanBeCancelled()
    {
        Village();
        var storage = B("Gold Storage");
        // The upgrade takes 750 food and leaves 250.
        Upgrade(storage);
        Button(storage, "CancelButton");
        Assert.Contains("Stop upgrading", Host(Dialog));
        Host(Yes, "frames 20");
        // After the stop the storage is not upgrading and still at level 1, and 375, half of the
        // 750 paid, is back in food.
        Assert.Equal((false, 1, 250 + 375), (storage.getController().isUpgrading(), storage.buildingModel.Level, Res.getCurrentValue(EResource.FOOD)));

        // The stone's removal is started and then stopped through the same Yes confirmation.
        Button(Stone, "RemoveButton");
        Button(Stone, "CancelButton");
        Host(Yes, "frames 20");
        var hall = B("Town Hall");
        Button(hall, "RepairTownHallButton");
        // The repair is started and then cancelled the same way.
        Host("click GUIManager/BuildingDialogs/RepairDialog/Dialog/Content/Bot/Button", "frames 20");
        Button(hall, "CancelButton");
        Host(Yes, "frames 20");
        Assert.False(Stone.getController().isRemoving() || hall.getController().isRepairing());
        // Both builders are free again after the three cancels.
        Assert.Equal(2, Res.getCurrentValue(EResource.BUILDER));
        // The three results are joined so that a missing command shows by name as "not sent" in
        // the failure.
        Assert.Equal("CancelConstruction CancelClearing CancelRepair", Sent("CancelConstruction") + " " + Sent("CancelClearing") + " " + Sent("CancelRepair"));
    }

    [Fact]
    public void AnObstacleIsClearedForItsCostAndTime()
    {
        Village();
        var stone = Stone;
        // A single tap selects the stone, and its remove button shows a price of 100.
        Assert.Contains("ButtonPriceText: 100", Host(Tap(stone), "frames 3", "dump GUIManager/BuildingsButtons"));
        Host(Btn + "RemoveButton", "frames 3");
        Assert.True(stone.getController().isRemoving());
        // 100 gold comes out of the 1000 held.
        Assert.Equal(900, Res.getCurrentValue(EResource.GOLD));
        // The closing bracket is part of the prefix, so 24 must be the only argument.
        Assert.Equal("ClearObstacle", Sent("ClearObstacle", "\"24\"]"));
        Wait(11);
        Assert.DoesNotContain(BattleMap.Instance.getEnvEntities(), e => e.name == "Small Stone");
        // The builder comes back and the clearing gives 2 XP.
        Assert.Equal((2, 2), (Res.getCurrentValue(EResource.BUILDER), Res.getCurrentValue(EResource.EXPERIENCE)));
    }

    [Fact]
    public void TheTownHallIsRepairedToItsFullLives()
    {
        Village();
        var hall = (TownHall)B("Town Hall");
        // The hall starts with 2 lives. The repair shows ten minutes and costs 200 gold, taking
        // 1000 to 800.
        Assert.Equal(2, hall.getCurrentLifes());
        Button(hall, "RepairTownHallButton");
        Assert.Contains("TimerText: 10m", Host("dump GUIManager/BuildingDialogs/RepairDialog"));
        Host("click GUIManager/BuildingDialogs/RepairDialog/Dialog/Content/Bot/Button", "frames 3");
        Assert.True(hall.getController().isRepairing());
        Assert.Equal(800, Res.getCurrentValue(EResource.GOLD));
        Assert.Equal("RepairTownHall", Sent("RepairTownHall", "\"1\"]"));
        Wait(601);
        // 601 s later the hall has 3 lives, and its repair button no longer shows.
        Assert.Equal(3, hall.getCurrentLifes());
        // The hall is tapped twice, as Button does, so the dump holds the selection's buttons.
        string buttons = Host(Tap(hall), "frames 20", Tap(hall), "frames 20", "dump GUIManager/BuildingsButtons");
        Assert.Contains("InfoButton", buttons);
        Assert.DoesNotContain("RepairTownHallButton", buttons);
    }

    [Fact]
    public void TappingACollectorFillsTheStorageAndLeavesTheRestInIt()
    {
        Village();
        // One tap on the mine collects, and the gold counter and the gold storage both show 1150.
        Host(Tap(B("Gold Mine")), "frames 20");
        Assert.Contains("CurrentText: 1150", Host("dump GUIManager/HUD/Counters/RightTopCounters/GoldCounter"));
        Assert.Equal(1150, Store("Gold Storage"));                         // the storage holds what the player has
        // 2 must be the only argument.
        Assert.Equal("CollectResources", Sent("CollectResources", "\"2\"]"));
        // Room for 100 food: 100 goes to the storage, 350 stays in the collector; then the storage is full.
        var collector = (BuildingResource)B("Food Collector");
        // The total is set to 1400, 100 under the food capacity of 1500 that the build-check test
        // shows.
        Res.setCurrentValue(EResource.FOOD, 1400);
        Host(Tap(collector), "frames 3");
        Assert.Equal((1500, 350), (Res.getCurrentValue(EResource.FOOD), collector.getCollector().getAmount()));
        // After 20 frames the second tap meets a full storage, and the collector keeps its 350.
        Host("frames 20", Tap(collector), "frames 3");
        Assert.Contains("Storage is full!", Host("dump BothGUIManager"));
        Assert.Equal(350, collector.getCollector().getAmount());
    }

    [Fact]
    public void CollectorsProduceOverTimeAndCanBeBoosted()
    {
        Village();
        var mine = (BuildingResource)B("Gold Mine");
        // 200 an hour and one unit a frame at most: 27 s (one and a half units) a frame gives one unit each.
        int before = mine.getCollector().getAmount();
        // updateVillage is called directly with a 27 s step, without running frames.
        for (int i = 0; i < 10; i++) BattleMap.Instance.getDefenderTeam().updateVillage(27f);
        Assert.Equal(before + 10, mine.getCollector().getAmount());
        mine.boost(100);
        // RunUntil waits until BoostBuilding for the mine (ID 2, as in the collecting test) is
        // logged.
        Assert.True(RunUntil(() => Sent("BoostBuilding", "\"2\"]") == "BoostBuilding"));
        mine.getCollector().setAmount(499);
        // From 499, two 100 s steps leave exactly 500: one unit more and no further.
        BattleMap.Instance.getDefenderTeam().updateVillage(100f);
        BattleMap.Instance.getDefenderTeam().updateVillage(100f);
        Assert.Equal(500, mine.getCollector().getAmount());
    }

    [Fact]
    public void WallsAreSelectedTogetherTurnedMovedAndUpgradedTogether()
    {
        Village();
        var walls = BattleMap.Instance.getAllBuidingsByType(TID.TID_BUILDING_WALL);
        // The two expands widen the selection from the tapped wall to three walls.
        Host(Tap(walls[0]), "frames 3", Btn + "ExpandWallSelectionButton", Btn + "ExpandWallSelectionButton", "frames 3");
        Assert.Equal(3, walls.Count(w => w.getController().isSelected()));
        Assert.Contains("Name: 3X Wall", Host("dump GUIManager/NameText0"));
        // Turned once the run would leave the map's margin: letting go puts each wall back on its own cell.
        Host(Btn + "RotateWallSelectionButton", "frames 3", "tap 640 700", "frames 3");
        // The three cells, 4 apart on row 28, are unchanged after the release.
        Assert.Equal("60,28 64,28 68,28", string.Join(" ", walls.Take(3).Select(w => w.getCell().x + "," + w.getCell().y)));
        Host(Tap(walls[0]), "frames 3", Btn + "ExpandWallSelectionButton", Btn + "ExpandWallSelectionButton", "frames 3");
        // Turned twice about the first wall the run points the other way; letting go keeps it there.
        Host(Btn + "RotateWallSelectionButton", Btn + "RotateWallSelectionButton", "frames 3", "tap 640 700", "frames 3");
        // Turned twice, the run mirrors about walls[0] at 60,28: 64 becomes 56 and 68 becomes 52.
        Assert.Equal("56,28 52,28", walls[1].getCell().x + "," + walls[1].getCell().y + " " + walls[2].getCell().x + "," + walls[2].getCell().y);
        // The list is JSON inside a quoted argument, hence the escaped quotes; it opens with the
        // entry at 52,28.
        Assert.Equal("MoveBuilding", Sent("MoveBuilding", "\"[{\\\"i\\\":16,\\\"x\\\":52,\\\"y\\\":28}"));
        // A single building dragged two tiles down the screen.
        var hut = B("Builder Hut");
        Vector3 p = Camera.main.WorldToScreenPoint(hut.getCenter());
        Host(Tap(hut), "frames 3", $"drag {(int)p.x} {(int)p.y} {(int)p.x} {(int)p.y - 60}", "frames 3");
        // 60 pixels down the screen land the hut at cell 100,40.
        Assert.Equal("100,40", hut.getCell().x + "," + hut.getCell().y);
        Assert.Equal("MoveBuilding", Sent("MoveBuilding", "\"[{\\\"i\\\":6,\\\"x\\\":100,\\\"y\\\":40}"));

        // Walls of level 2 need town hall 2.
        TownHall2();
        // Enough gold for the 2000 that the two walls cost.
        Res.setCurrentValue(EResource.GOLD, 2500);
        // A single expand from walls[3] selects two walls.
        Host(Tap(walls[3]), "frames 3", Btn + "ExpandWallSelectionButton", "frames 3", Btn + "UpgradeButton", "frames 3");
        Assert.Contains("2000", Host(Dialog));
        Host(Yes, "frames 3");
        // Only the fourth and fifth walls reach level 2, and 2500 less 2000 leaves 500.
        Assert.Equal(new[] { 1, 1, 1, 2, 2 }, walls.Select(w => w.getCommonModel().getLevel()));
        Assert.Equal(500, Res.getCurrentValue(EResource.GOLD));
        // Both walls go in a single UpgradeMultipleBuildings command.
        Assert.Equal("UpgradeMultipleBuildings", Sent("UpgradeMultipleBuildings"));
    }

    [Fact]
    public void TheInfoDialogShowsTheBarsOfWhatTheBuildingDoes()
    {
        Village();
        // Opens a building's dialog with the given button, dumps it and closes it, so the next
        // building can be tapped.
        string Info(string name, string button = "InfoButton", string dialog = "InfoDialog")
        {
            Button(B(name), button);
            string shown = Host("dump GUIManager/BuildingDialogs/" + dialog);
            Host("click GUIManager/BuildingDialogs/" + dialog + "/Dialog/CloseButton");
            return shown;
        }
        string storage = Info("Gold Storage");
        foreach (string shown in new[] { "Gold Storage ( Level 1 )", "Hitpoints:  400/400", "Storage:  1000/1500", "Description: Keeps your gold safe." })
            Assert.Contains(shown, storage);
        Assert.Contains("Damage:", Info("Archer Tower"));
        Assert.Contains("Troops:  4/8", Info("Defense Army"));                        // its 4 footmen, 8 at its last level
        Assert.Contains("Production:", Info("Gold Mine"));
        Assert.Contains("Hitpoints:  250/250", Info("Builder Hut"));                  // its last level
        Assert.Contains("Troops:  10/20", Info("Army Camp", "ArmyCampButton", "ArmyCampDialog"));   // the camps' room
    }

    [Fact]
    public void TheMapAndHomeButtonsGoToTheWorldMapAndBackBehindTheClouds()
    {
        Village();
        // The camera position before leaving, compared exactly on return.
        Vector3 view = Camera.main.transform.position;
        // The clouds close over the village before the world map shows.
        Host("click GUIManager/HUD/Buttons/MapButton", "frames 2");
        // Two frames after the click a scene load is under way and the village is still the
        // current scene.
        Assert.True(SceneManager.Instance.isLoadingScene() && SceneManager.Instance.isVillage());
        Assert.True(RunUntil(() => SceneManager.Instance.isBigMapScene() && !SceneManager.Instance.isLoadingScene()));
        string map = Host("frames 30", "dump GUIManager");
        Assert.Contains("HomeButton", map);
        Assert.Contains("QuestButton", map);
        // The world map's HUD has home and quest buttons but no shop.
        Assert.DoesNotContain("ShopButton", map);
        Host("click GUIManager/GoToVillageButton", "frames 10", "click GUIManager/HUD/Buttons/HomeButton");
        Assert.True(RunUntil(VillageLoaded));
        Assert.Equal(view, Camera.main.transform.position);               // the view is on the village again
        Assert.Contains("MapButton", Host("frames 30", "dump GUIManager"));
        // The village was kept under the world map: it is not asked for again.
        Assert.DoesNotContain("GET /state", server.Lines().Substring(mark));
    }

    [Fact]
    public void TheHUDCountsTheResourcesAndALevelUpTellsTheWorldMap()
    {
        Village();
        // Carriage returns are removed so the nested dump's indented lines match.
        string hud = Host("dump GUIManager/HUD").Replace("\r", "");
        foreach (string shown in new[] { "GoldCounter\n        Slider\n        CurrentText: 1000\n        MaxText: 2500", "BuilderCounter\n        Slider\n        CurrentText: 2", "ShieldCounter\n      Text: No shield" })
            Assert.Contains(shown, hud);
        // This village's HUD has no stone counter.
        Assert.DoesNotContain("StoneCounter", hud);
        // Two storages upgraded and finished now: 30 XP, player level 2.
        foreach (string name in new[] { "Gold Storage", "Food Storage" })
        {
            Upgrade(B(name));
            // Each storage's job is finished at once for 4 gems.
            Assert.Contains("now for 4 gems?", Button(B(name), "FinishNowButton") + Host(Dialog));
            Host(Ok, "frames 20");
        }
        // 8 gems are spent, and 15 XP from each storage makes 30, exactly level 2.
        Assert.Equal((92, 2), (Res.getCurrentValue(EResource.GEMS), DataPersistent.Instance.getMainPlayer().getPlayerInfo().getPlayerLevel()));
        hud = Host("frames 10", "dump GUIManager/HUD").Replace("\r", "");
        // The XP bar starts level 2 at 0 of 50, the need for the next level.
        Assert.Contains("CurrentText: 0\n    MaxText: 50\n    Level: 2", hud);
        Assert.Contains("PowerLevel\n    Text2\n      Text: 2", hud);
        // The level reaches the server as a NodeUpdate line for this player carrying level 2.
        Assert.True(RunUntil(() => server.Lines().Substring(mark).Split('\n').Any(l => l.StartsWith("io NodeUpdate uid=" + Uid + " ") && l.Contains("\"n\":{\"l\":\"2\"}"))));
    }

    [Fact]
    public void BuildChecksAskForAFreeSpotTheCostAFreeBuilderAndTheTownHallLevel()
    {
        Village();
        var bm = BuildingManager.Instance;
        var req = Requirements.Instance;
        // A 4x4 spot at 8,28 is free, but one cell to the left or one cell up overlaps.
        Assert.True(bm.checkIfCanBuild(new Point(8, 28), new Point(4, 4)));
        Assert.False(bm.checkIfCanBuild(new Point(7, 28), new Point(4, 4)) || bm.checkIfCanBuild(new Point(8, 27), new Point(4, 4)));
        // A 12x12 at 141,40 and a 4x4 at 70,74 are refused too.
        Assert.False(bm.checkIfCanBuild(new Point(141, 40), new Point(12, 12)) || bm.checkIfCanBuild(new Point(70, 74), new Point(4, 4)));
        // Checked against its own spot, an existing building passes.
        Assert.True(bm.checkIfCanBuild(B("Town Hall")));
        // Exactly 1000 gold is enough for 1000 but not for 1001.
        Assert.True(req.haveEnoughResource(EResource.GOLD, 1000) && !req.haveEnoughResource(EResource.GOLD, 1001));
        // The maximum check compares with capacity: food stops at 1500, while gems allow 100000.
        Assert.True(req.haveEnoughResourceMaximum(EResource.GEMS, 100000) && !req.haveEnoughResourceMaximum(EResource.FOOD, 1501));
        // A second cannon is allowed (1 of 2), but no further archer tower.
        Assert.True(req.haveEnoughBuildingAmount(B("Cannon").getCommonModel()) && !req.haveEnoughBuildingAmount(B("Archer Tower").getCommonModel()));
        // The cannon's next level is allowed at this town hall level, while the archer tower's is
        // not.
        Assert.True(req.haveEnoughBuildingLevel(B("Cannon").getCommonModel().getNextLevel(), TID.TID_BUILDING_TOWN_HALL));
        Assert.False(req.haveEnoughBuildingLevel(B("Archer Tower").getCommonModel().getNextLevel(), TID.TID_BUILDING_TOWN_HALL));
        Assert.True(req.thereAreFreeBuilder());
        // With builders set to 0, no builder is free.
        Res.setCurrentValue(EResource.BUILDER, 0);
        Assert.False(req.thereAreFreeBuilder());
    }
}

/// <summary>The arithmetic of collectors, storages, gem prices and player levels.</summary>
public class VillageRuleTests : TestWorld
{
    [Fact]
    public void ACollectorHoldsBetweenNothingAndItsCapacity()
    {
        // A collector with a capacity of 500.
        var c = new Collector(500);
        c.add(450);
        // At 450, 50 more fits and 51 does not.
        Assert.True(c.canAdd(50) && !c.canAdd(51));
        // Adding 100 past the room leaves it full.
        c.add(100);
        Assert.True(c.isFull());
        // Taking more than it holds stops at 0.
        c.take(600);
        Assert.Equal(0, c.getAmount());
        c.add(120);
        // takeAll returns what was held and empties the collector.
        Assert.Equal((120, 0), (c.takeAll(), c.getAmount()));
    }

    [Fact]
    public void StoragesTakeWhatFitsAndGemsPayForTimeAndResources()
    {
        var r = new ResourceManager();
        r.setMaxValue(EResource.GOLD, 1500);
        r.setCurrentValue(EResource.GOLD, 1400);
        // modifyCurrentValue returns the part that did not fit: 1400 + 450 stops at 1500 and
        // returns 350, the same split as the food collector's.
        Assert.Equal((350, 1500), (r.modifyCurrentValue(EResource.GOLD, 450), r.getCurrentValue(EResource.GOLD)));
        // Taking 2000 from 1500 stops at 0 and returns the shortfall, −500.
        Assert.Equal((-500, 0), (r.modifyCurrentValue(EResource.GOLD, -2000), r.getCurrentValue(EResource.GOLD)));
        Assert.Equal(0, r.modifyCurrentValue(EResource.GEMS, 450));
        // Gem prices for food amounts: 0 is free, small amounts cost 1, and 750 costs 4, the price
        // the barrack's offer showed.
        Assert.Equal(new[] { 0, 1, 1, 4, 5 }, new[] { 0, 1, 100, 750, 1000 }.Select(a => r.gemsForResource(EResource.FOOD, a)));
        // Gem prices for seconds: 0 is free, 30 s costs 1, an hour 20, a day 260 and a week 1000.
        Assert.Equal(new[] { 0, 1, 3, 11, 20, 260, 1000 }, new[] { 0f, 30, 300, 1800, 3600, 86400, 604800 }.Select(GlobalsModel.getGemsForTime));
        int level, rest;
        // Level 2 takes 30 XP and level 3 takes 50 more, so 87 gives level 3 with 7 over.
        PowerLevelExperienceModel.getLevelAndRemainingXP(30 + 50 + 7, out level, out rest);
        Assert.Equal((3, 7), (level, rest));
    }
}
