/*
 * Plays the game through the host's input lines against a ServerFixture whose Lines() log holds
 * every command the client sends. Each test then checks the player's state, the saved keys and the
 * logged commands. Tests begin either from the loaded village (Start) or as a new player with no
 * saved tutorial step. They move by tapping entities at their screen points, clicking UI paths and
 * running frames, and use RunUntil to wait for results that arrive later, such as the logged
 * server calls.
 */
using System;
using System.Linq;
using GarnoVik.Game;
using PelriTor.Framework.TriggerSys;
using PelriTor.IAP;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>Achievements, quests, the tutorial, gem packs and the game service's achievements, from the host's input lines.</summary>
public class ProgressTests : GameWorld
{
    public ProgressTests(ServerFixture server) : base(server) { }

    /// <summary>
    /// UI paths used as prefixes for clicks and dumps. Confirm is a complete host line that presses
    /// the confirmation dialog's single button, used after Finish Now to accept the gem cost.
    /// </summary>
    const string Ach = "GUIManager/AchievementDialog/Dialog/", Button = "GUIManager/HUD/Counters/LefttTopCounters/AchievementsButton";
    const string Quest = "GUIManager/ChapterInfoDialog/Dialog/", Confirm = "click BothGUIManager/ConfirmationDialog/Dialog/Content/OneButton/Button";
    const string Name = "Tutorial/GUI/TutorialSetNameDialog/Dialog/Content/";
    // HUD objects that every village step of the tutorial hides (TutorialDirector.hideGUIElements), shown again at its end.
    static readonly string[] Hidden = { "ShopButton", "MapButton", "InventoryButton", "ShieldCounter", "Chat" };
    /// <summary>
    /// Names from the GUIManager dump with their indentation trimmed, so they can be compared as
    /// sets against Hidden.
    /// </summary>
    static string[] Shown() => Host("dump GUIManager").Split('\n').Select(line => line.Trim()).ToArray();

    static string Me => Client.getClientSingleton().getID();
    static Player Main => DataPersistent.Instance.getMainPlayer();
    static int Gems => Main.getResourceM().getCurrentValue(EResource.GEMS);
    /// <summary>
    /// Counts non-overlapping hits in the whole server log from the length lost when they are
    /// removed. For example, a 40-character log with two 10-character hits gives (40 - 20) / 10 =
    /// 2.
    /// </summary>
    int Count(string what) => (server.Lines().Length - server.Lines().Replace(what, "").Length) / what.Length;
    /// <summary>
    /// The logged prefix of a command this player sent. Tests either append the JSON arguments or
    /// match the prefix alone.
    /// </summary>
    string Sent(string cmd) => "cmd " + cmd + " uid=" + Me + " args=";

    // The village loaded and its defense alert closed.
    void Start()
    {
        StartVillage();
        // Five frames let the defense alert appear before its OK is clicked, then fifteen frames
        // let it close.
        Host("frames 5", "click GUIManager/AlertBattleLog/Dialog/Content/OkButton", "frames 15");
    }

    // "tap X Y" on the screen point of an entity's centre.
    static string Tap(string name)
    {
        // Takes the first entity whose model name starts with name. First throws when there is
        // none, which fails the test.
        var e = GarnoVik.BattleMapGameEntity.getAllEntities().First(x => x.getCommonModel().getName().StartsWith(name));
        Vector3 p = Camera.main.WorldToScreenPoint(e.getCenter());
        // The coordinates are cast to int because tap takes whole pixels.
        return "tap " + (int)p.x + " " + (int)p.y;
    }

    // Upgrades a building and finishes it with gems; taps wait a few frames after a dialog (GUIManager.avoidNextOpenButton).
    static string[] Upgrade(string name) => new[] { "frames 8", Tap(name), "click GUIManager/BuildingsButtons/Buttons/UpgradeButton",
        "click GUIManager/UpgradeDataDialog/Dialog/Footer/Button", "frames 8", Tap(name),
        "click GUIManager/BuildingsButtons/Buttons/FinishNowButton", Confirm, "frames 5" };

    // Reaches level 2 (30 XP): the gold and food storages upgraded and finished with gems.
    static string[] ReachLevel2() => Upgrade("Gold Storage").Concat(Upgrade("Food Storage")).ToArray();

    [Fact]
    public void AnAchievementIsClaimedInItsDialogAndTheNextOfItsChainAdvancesWithTheGame()
    {
        Start();
        Assert.True(RunUntil(() => Host("dump " + Button).Contains("NotificationText: 1")));   // 11 small scenery gone of 13
        int gems = Gems;
        // Opening the dialog puts the claimable first tier in the top row, with its claim button.
        string list = Host("click " + Button, "dump " + Ach + "Content/Bot/Scroll/Content/Achievement0");
        Assert.Contains("TittleText: Nice and Tidy", list);
        Assert.Contains("ClaimButton", list);
        // Claiming the achievement grants 10 points and 5 gems, and replaces the row with the next
        // tier of the chain, already at 11 of 12.
        list = Host("click " + Ach + "Content/Bot/Scroll/Content/Achievement0/ClaimButton", "dump " + Ach.TrimEnd('/'));
        Assert.Equal(10, Main.getAchievementSys().getAchievementsPoints());
        Assert.Equal(gems + 5, Gems);
        // The local gem count changes at once, while the AddResource command, with the gems as its
        // third of four arguments, is awaited with RunUntil.
        Assert.True(RunUntil(() => server.Lines().Contains(Sent("AddResource") + "[\"0\",\"0\",\"5\",\"0\"]")));
        Assert.Contains("Text: 10", list);
        Assert.Contains("TittleText: Nice and Tidy II", list);
        Assert.Contains("AmountText: 11/12", list);
        // The names of claimed achievements are saved, each followed by a $.
        Assert.Equal("Nice and Tidy$", SaveSys.getString("ACHIEVEMENTS", ""));
        // With nothing left to claim, the badge's NotificationText is gone from the dump once the
        // dialog has closed.
        Assert.DoesNotContain("NotificationText", Host("click " + Ach + "CloseButton", "frames 15", "dump " + Button));

        // The last small stone cleared (finished with a gem): the trigger advances the next one, which can be claimed.
        Host("frames 8", Tap("Small Stone"), "click GUIManager/BuildingsButtons/Buttons/RemoveButton", "frames 8", Tap("Small Stone"),
            "click GUIManager/BuildingsButtons/Buttons/FinishNowButton", Confirm, "frames 5");
        // Finishing a clearing with gems sends FinishNowClearing.
        Assert.Contains(Sent("FinishNowClearing"), server.Lines());
        // Clearing the twelfth stone brings the tier to 12 of 12, so the badge shows one claimable
        // again.
        Assert.Contains("NotificationText: 1", Host("dump " + Button));
        Assert.Contains("ClaimButton", Host("click " + Button, "dump " + Ach + "Content/Bot/Scroll/Content/Achievement0"));
    }

    [Fact]
    public void SavedAchievementsStayClaimedAndOnlyAvailableOnesCount()
    {
        // Written before Start so that the achievement system loads them as a returning player's
        // claims.
        SaveSys.setString("ACHIEVEMENTS", "Nice and Tidy$");
        SaveSys.setString("ACHIEVEMENT_POINTS", "10");
        Start();
        var sys = Main.getAchievementSys();
        Assert.Equal(10, sys.getAchievementsPoints());
        // Flattens the in-progress lists of every action into names. A claimed achievement is
        // absent, and the next one of its chain is present.
        var names = sys.getAllAchivementsInProgress().Values.SelectMany(l => l).Select(a => a.model.Name).ToList();
        Assert.Contains("Nice and Tidy II", names);
        Assert.DoesNotContain("Nice and Tidy", names);
        Assert.DoesNotContain("Bigger Town II", names);                                  // its prerequisite is not claimed
        var town = sys.getAllAchivementsInProgress()[TAction.ach_upgrade].Single(a => a.model.Name == "Bigger Town");
        AchievementInfo finished = null;
        sys.onFinishAchievement += a => finished = a;
        Main.getTriggerSys().trigger(TAction.ach_upgrade);          // an upgrade that leaves the town hall at level 1
        // A bare ach_upgrade trigger leaves Bigger Town at status 0 of target 1 and raises no
        // onFinishAchievement, so the tuple checks all three at once.
        Assert.Equal((0, 1, null), (town.currentStatus, town.getTargetCount(), finished));
        // For ach_reach_crowns the target is ActionTarget (300), not ActionCount (1).
        var crowns = new AchievementInfo(new AchievementModel { Action = "ach_reach_crowns", ActionCount = 1, ActionTarget = 300 });
        Assert.Equal(300, crowns.getTargetCount());
    }

    [Fact]
    public void TriggerConditionsCountTheirActionsAndTriggersFireOnceOrRepeat()
    {
        var level = new TriggerCondition(5, TAction.reach_level, "", -1, -1, 0);
        // update returns true when it takes the step. reach_level_0002 is accepted for
        // reach_level, and 4 is still below the target 5.
        Assert.True(level.update((int)TAction.reach_level_0002, "", -1, 4) && !level.isMet());
        level.update((int)TAction.reach_level_0002, "", -1, 5);
        Assert.True(level.isMet());                                    // a level keeps the highest value seen
        // Target 500 of steal_gold, only on node npc1 and from level 2 up.
        var gold = new TriggerCondition(500, "steal_gold", "npc1", 2, -1, 0);
        Assert.False(gold.update((int)TAction.steal_gold, "pve1", 3, 400));                     // another node
        Assert.False(gold.update((int)TAction.steal_gold, "npc1", 1, 400));                     // below its level
        // 200 from the combined action plus 300 from steal_gold make 500, the target. The two
        // rejected 400s added nothing.
        gold.update((int)TAction.steal_gold_food_stones, "npc1", 2, 200);
        gold.update((int)TAction.steal_gold, "npc1", 3, 300);
        Assert.True(gold.isMet());                                     // other actions add up
        // An unknown action name maps to 0.
        Assert.Equal(0, TriggerCondition.actionStr2Int("no_such_action"));

        int fired = 0;
        var sys = new TriggerSys();
        // Both triggers wait on kill_troop, which unit_died counts towards. The single-shot one
        // needs 2, and the repeating one never completes because its target is int.MaxValue.
        var once = new Trigger(Connector.AND, new Counter(() => fired++), new TriggerCondition(2, TAction.kill_troop, "", -1, -1, 0), true);
        var repeat = new Trigger(Connector.AND, new Counter(() => fired += 10), new TriggerCondition(int.MaxValue, TAction.kill_troop, "", -1, -1, 0), false);
        sys.addTrigger(once);
        sys.addTrigger(repeat);
        // After the first unit_died the single-shot trigger is at 1 of 2 and the repeating one
        // adds 10. The scout action counts for neither, so fired is 10.
        sys.trigger((int)TAction.unit_died, "", -1, 1);
        sys.trigger((int)TAction.scout, "", -1, 1);
        Assert.Equal(10, fired);                                       // the repeating one reports each step
        // The second unit_died brings the single-shot trigger to 2, so it adds 1, and the
        // repeating one adds another 10: 10 + 1 + 10 = 21.
        sys.trigger((int)TAction.unit_died, "", -1, 1);
        Assert.Equal(21, fired);
        Assert.Equal(new[] { repeat }, sys.triggers);                  // the single-shot one is dropped once met
    }

    /// <summary>
    /// A TriggerResponse that runs a callback, so that tests can count firings.
    /// </summary>
    class Counter : TriggerResponse
    {
        readonly Action onFire;
        public Counter(Action onFire) { this.onFire = onFire; }
        public override void fire() => onFire();
    }

    [Fact]
    public void AnAreaQuestIsCompletedByLevelTwoAndItsRewardClaimedInTheQuestDialog()
    {
        Start();
        var quests = Main.getChapterPerArea().getQuestSys();
        // The first area quest is the current one before anything has been played.
        Assert.Equal("ch01q01", quests.getCurQuest().getName());
        // Claiming before the quest is complete only raises an alert.
        Assert.Contains("Text: Finish the quest to claim its reward", Host("click GUIManager/HUD/Buttons/QuestLogButton",
            "click " + Quest + "Content/ClaimButton", "dump BothGUIManager/AlertMessages"));
        Host("click " + Quest + "CloseButton");
        Host(ReachLevel2());
        Assert.Equal(2, Main.getPlayerInfo().getPlayerLevel());
        Assert.True(quests.isThereAnyQuestToClaim());
        // The area-quest update is matched character for character, with its JSON escaped inside
        // the argument array.
        Assert.Contains(Sent("UpdateAreaQuests") + @"[""[{\""t\"":\""190001\"",\""l\"":\""1\"",\""p\"":[\""1\"",\""2\"",\""3\""],\""d\"":0,\""c\"":2}]""]", server.Lines());
        int gems = Gems;
        // The claim moves the dialog on to ch01q02 and grants 5 gems.
        string dialog = Host("click GUIManager/HUD/Buttons/QuestLogButton", "click " + Quest + "Content/ClaimButton", "dump " + Quest.TrimEnd('/'));
        Assert.Contains("Text: ch01q02", dialog);
        Assert.Equal(gems + 5, Gems);
        // This AddResource carries three arguments, where the achievement claim sent four.
        Assert.True(RunUntil(() => server.Lines().Contains(Sent("AddResource") + "[\"0\",\"0\",\"5\"]")));
        // A completed quest is added to the saved total and also finishes the Quest Taker
        // achievement.
        Assert.Equal("1", SaveSys.getString("TOTAL_AREA_QUEST_COMPLETED", ""));
        Assert.Contains(Main.getAchievementSys().getAllAchivementsInProgress()[TAction.ach_finish_quest], a => a.model.Name == "Quest Taker" && a.isFinish());
    }

    [Fact]
    public void TheRatePromptComesWithTheThirdQuestAndDailyQuestsUnlockAtTheirLevel()
    {
        Start();
        var quests = Main.getChapterPerArea().getQuestSys();
        var triggers = Main.getTriggerSys();
        // The level and the troop count are fed straight into the trigger system rather than
        // played, to reach the third quest quickly.
        triggers.trigger(TriggerContants.EImplicitEvent.PlayerLevelUp, "", -1, 2);                  // ch01q01: level 2
        Host("click GUIManager/HUD/Buttons/QuestLogButton", "click " + Quest + "Content/ClaimButton");
        triggers.trigger(TAction.unit_produced, "Barbarian", 1, 5);                                 // ch01q02: 5 troops
        Host("click " + Quest + "Content/ClaimButton");
        Assert.Equal("ch01q03", quests.getCurQuest().getName());
        // The rate prompt arrives as a confirmation dialog and gets a longer limit, 90, to appear.
        Assert.True(RunUntil(() => Host("dump BothGUIManager/ConfirmationDialog").Contains("Do you enjoy the game?"), 90));
        Assert.Equal("1", SaveSys.getString("RATE_APP_WINDOW", ""));

        var daily = Main.getDailyQuestSys();
        // Daily quests stay locked at level 4 and begin at level 5.
        triggers.trigger(TriggerContants.EImplicitEvent.PlayerLevelUp, "", -1, 4);
        Assert.Null(daily.getCurQuest());
        triggers.trigger(TriggerContants.EImplicitEvent.PlayerLevelUp, "", -1, 5);
        Assert.Equal("Daily Quest", daily.getCurQuest().getName());
        Assert.True(RunUntil(() => server.Lines().Contains(Sent("UpdateDailyQuest"))));
    }

    [Fact]
    public void TheTutorialResumesAtItsSavedStepRechargesManaSetsTheNameAndOnceFinishedDoesNotStartAgain()
    {
        // Saving the rechargeMana state as the step makes the tutorial resume there instead of at
        // its start.
        SaveSys.setString("TUTURIAL_STEPS", ((int)TutorialDirector.TutorialStates.rechargeMana).ToString());
        Start();
        Assert.True(RunUntil(() => Host("dump Tutorial/GUI").Contains("Text: Your spells need mana. Recharge it at the mana counter.")));
        // During a village step none of the hidden HUD objects appear in the dump.
        Assert.Empty(Shown().Intersect(Hidden));
        // The starting village's mana storage holds the mana brewed at the spell house; the shop is hidden.
        const string Spells = "GUIManager/BuildingDialogs/SpellDialog/Dialog/";
        Host("frames 8", Tap("Spell House"), "click GUIManager/BuildingsButtons/Buttons/SpellsButton", "click " + Spells + "Content/Mana/RechargeButton",
            "frames 2", "click " + Spells + "CloseButton");
        Assert.True(RunUntil(() => server.Lines().Contains(Sent("TrainMana"))));
        // The village has its archer tower: on to the name.
        Assert.True(RunUntil(() => Host("dump Tutorial/GUI").Contains("Text: Well done! Now choose a name for your village.")));
        Assert.True(GameInfo.Instance.playingTutorial);
        // The saved step already reads -1 while the name dialog is up.
        Assert.Equal("-1", SaveSys.getString("TUTURIAL_STEPS", ""));
        // The first two names typed have 2 and 13 characters, outside the 3 to 12 limit, so both
        // are refused with an alert and the dialog stays open.
        Host("frames 15", "click Tutorial/GUI/Images/oldGuy", "frames 15", "type " + Name + "InputField Al", "click " + Name + "AcceptButton");
        Host("type " + Name + "InputField Bartholomew13", "click " + Name + "AcceptButton");
        string messages = Host("dump BothGUIManager/AlertMessages");
        Assert.Contains("Text: The name needs at least 3 characters", messages);
        Assert.Contains("Text: The name can have at most 12 characters", messages);
        Assert.Contains("TutorialSetNameDialog", Host("dump Tutorial/GUI"));
        // A valid name is sent by ChangeName and applied to the player.
        Host("type " + Name + "InputField Bobby", "click " + Name + "AcceptButton", "frames 5");
        Assert.True(RunUntil(() => server.Lines().Contains(Sent("ChangeName") + "[\"Bobby\"]")));
        Assert.Equal("Bobby", Main.getPlayerInfo().getPlayerName());
        Assert.Equal("0", SaveSys.getString("TUTURIAL_STEPS", ""));    // the achievement step next
        Assert.True(RunUntil(() => Host("dump Tutorial/GUI").Contains("Text: Complete achievements to earn gems.")));
        Assert.Contains("arrow", Host("dump Tutorial/GUI/Images"));    // on the achievements button, shown again
        Host("click " + Button, "frames 5", "click " + Ach + "CloseButton");
        // The Tutorial object is removed when the tutorial ends, which gets a longer limit of 120.
        Assert.True(RunUntil(() => GameObject.Find("Tutorial") == null, 120));
        Assert.False(GameInfo.Instance.playingTutorial);
        // A finished tutorial saves step 5, which the next start reads as done.
        Assert.Equal("5", SaveSys.getString("TUTURIAL_STEPS", ""));
        // Subset check: every hidden HUD object is present in the dump again.
        Assert.Subset(Shown().ToHashSet(), Hidden.ToHashSet());

        // A reset and a new start with step 5 saved must not bring the tutorial back.
        PlayerLoop.Reset();
        Start();
        Assert.Null(GameObject.Find("Tutorial"));
        Assert.False(GameInfo.Instance.playingTutorial);
    }

    [Fact]
    public void ANewPlayersTutorialFightsAtItsCampThenGoesHomeToTrainTheArmy()
    {
        PlayerPrefs.DeleteKey("TUTURIAL_STEPS");                       // a new player
        Scene.Build();
        // A new player's first scene is a battle, and the limit of 900 allows for the march to the
        // camp.
        Assert.True(RunUntil(InBattle, 900));
        Assert.True(GameInfo.Instance.playingTutorial);
        // The escaped JSON of the move names the tutorial camp by this player's uid.
        Assert.Contains("\\\"did\\\":\\\"tutorial" + Me + "\\\"", server.Lines());   // the army marched to its camp
        Assert.Contains("req GET /enemy uid=" + Me, server.Lines());
        Assert.True(RunUntil(() => Host("dump Tutorial/GUI").Contains("Text: Help! They have locked me in this cage.")));
        Host("frames 15", "click Tutorial/GUI/Background", "frames 20");    // a talk moves on a text a tap
        Assert.Contains("Text: Cast a freeze spell on their towers first!", Host("dump Tutorial/GUI"));
        Host("click Tutorial/GUI/Background", "frames 20");
        Assert.Contains("_handTapping", Host("dump Tutorial/WorldGUI"));   // the spell's hint
        // Item 1 is the freeze spell, cast at a fixed screen point.
        Host("click GUIManager/Battle/Items/1", "tap 394 581", "frames 30");
        Assert.Contains("Text: Now hold on the battlefield to send in your troops.", Host("dump Tutorial/GUI"));
        Host("click Tutorial/GUI/Background", "frames 20");
        Assert.Contains("_handMoving", Host("dump Tutorial/WorldGUI"));    // the troops' hint
        // Item 0 sends in the troops at the same point, then the battle is ended.
        Host("click GUIManager/Battle/Items/0", "tap 394 581", "frames 30", "click GUIManager/Battle/EndButton", "frames 30");
        Assert.True(RunUntil(() => server.Lines().Contains(Sent("RecallMove"))));
        // The tutorial fight sends neither SpawnUnit nor EndBattle to the server, only the army's
        // RecallMove.
        Assert.DoesNotContain(Sent("SpawnUnit"), server.Lines());
        Assert.DoesNotContain(Sent("EndBattle"), server.Lines());
        Host("click GUIManager/Battle/ReturnButton");
        Assert.True(RunUntil(() => Host("dump Tutorial/GUI").Contains("Text: Let's go home and get the village ready.")));
        Assert.Empty(Shown().Intersect(Hidden.Append("ManaCounter").Append("AchievementsButton")));   // hidden on the map too
        Host("click GUIManager/HUD/Buttons/HomeButton");
        Assert.True(RunUntil(VillageLoaded));
        // Back home the saved step is -4, the army-training step.
        Assert.Equal("-4", SaveSys.getString("TUTURIAL_STEPS", ""));
        Assert.True(RunUntil(() => Host("dump Tutorial/GUI").Contains("Text: Now train an army at the barrack.")));
        Assert.Empty(Shown().Intersect(Hidden.Append("ManaCounter").Append("ClanButton")));
        const string D = "GUIManager/BuildingDialogs/BarrackDialog/Dialog/";
        Host("frames 8", Tap("Barrack"), "click GUIManager/BuildingsButtons/Buttons/BarrackTroopsButton", "frames 20");
        // The floating hint counts the current population plus the footman just queued, out of 20.
        Assert.Contains("FloatingText: Train your army: " + (Main.getResourceM().getCurrentValue(EResource.POBLATION) + 1) + "/20",
            Host("click " + D + "Content/Units/Unit Footman", "frames 20", "dump Tutorial/GUI"));
        while (Main.getResourceM().getCurrentValue(EResource.POBLATION) + Queued() < 20) Host("click " + D + "Content/Units/Unit Footman", "frames 5");
        Host("click " + D + "Content/Queue/FinishButton", "frames 20");
        Assert.Contains("arrow", Host("dump Tutorial/GUI/Images"));      // on the dialog's exit
        Host("click " + D + "Exit");
        Assert.True(RunUntil(() => Host("dump Tutorial/GUI").Contains("Text: Well done! Now choose a name for your village.")));
        Assert.Equal("-1", SaveSys.getString("TUTURIAL_STEPS", ""));    // the village has its tower: on to the name
    }

    [Fact]
    public void ANewStartDuringTheFirstBattleFightsItAgain()
    {
        PlayerPrefs.DeleteKey("TUTURIAL_STEPS");
        Scene.Build();
        Assert.True(RunUntil(InBattle, 900));
        Host("quit");                                                   // the battle ends, the army goes home
        PlayerLoop.Reset();
        Scene.Build();
        Assert.True(RunUntil(InBattle, 1500));                          // once home, it marches to the camp again
        // Two CreateMove commands: one march from the first start and one from the new start.
        Assert.Equal(2, Count(Sent("CreateMove")));
        Assert.True(RunUntil(() => Host("dump Tutorial/GUI").Contains("Text: Help! They have locked me in this cage.")));
    }

    /// <summary>
    /// True only in an attack scene that has finished loading.
    /// </summary>
    static bool InBattle() => SceneManager.Instance.isAttack() && !SceneManager.Instance.isLoadingScene();

    /// <summary>
    /// The count of the first unit queued at the first barrack, or 0 when that barrack has no unit
    /// production.
    /// </summary>
    static int Queued() => UnitProductionManager.Instance.getProduction(BattleMap.Instance.getAllBuidingsByType(TID.TID_BUILDING_BARRACK)[0].getID()) is Productions.UnitProduction p ? p.getUnitPrototypes()[0].count : 0;

    [Fact]
    public void AGemPackBoughtUnpaidFailsAndAPaidOneAddsItsGems()
    {
        Start();
        string failed = null;
        Host("click GUIManager/HUD/Buttons/ShopButton", "click GUIManager/GUIShop/TreasureCategory");
        // The listener records the product and the reason of a failed purchase. The test store
        // declines a payment unless testAnswersPaid is set.
        vg_IAPManagers.Instance.onFailPurchase.AddListener((why, product) => failed = product.productID + ": " + why);
        int gems = Gems;
        Host("click GUIManager/GUIShop/ShopDialog/Scroll/List/gems_pack_1", "frames 5");
        Assert.Equal("gems_pack_1: Fail to purchase product. PurchaseFailureReason:PaymentDeclined", failed);
        Assert.Equal(gems, Gems);
        // Reset in finally so that a failing click cannot leave later tests paying.
        UnityPurchasing.testAnswersPaid = true;
        try { Host("click GUIManager/GUIShop/ShopDialog/Scroll/List/gems_pack_2", "frames 5"); }
        finally { UnityPurchasing.testAnswersPaid = false; }
        // Only the paid pack adds gems: 500, with a single AddResource in the whole log.
        Assert.Equal(gems + 500, Gems);
        Assert.True(RunUntil(() => server.Lines().Contains(Sent("AddResource") + "[\"0\",\"0\",\"500\",\"0\"]")));
        Assert.Equal(1, Count(Sent("AddResource")));
    }

    [Fact]
    public void LevelsTwoToSixReportTheGameServicesAchievementsOnce()
    {
        Start();
        // The game service must be signed in and have its achievement manager before levels are
        // raised.
        Assert.True(GoogleSDKManager.Instance.isSignInSuccessful());
        Assert.NotNull(GoogleSDKManager.Instance.getAchievementMan());
        string log = Host(ReachLevel2());                               // level 2: its achievement reported, unlocked
        // Level 2 gives one level-up event and one unlocked report.
        Assert.Equal((1, 1), (Lines(log, "player_reach_level {level=2}"), Lines(log, "PlayGames ReportProgress ACHIEVEMENT_ID_NEW_COMMANDER 100 unlocked")));
        // Out captures the console output while levels 3 to 6 are reached.
        string more = Out(RaiseToLevel6);
        // Four level-ups, one for each of levels 3 to 6.
        Assert.Equal(4, Lines(more, "player_reach_level"));
        foreach (var id in new[] { "COMPETENT", "AWESOME", "BULWARK", "MASTER" })  // each level its own; those unlocked are not sent again
            Assert.Equal(1, Lines(more, "PlayGames ReportProgress ACHIEVEMENT_ID_" + id + " 100 unlocked"));
        // Exactly four reports in all, so the level-2 achievement is not reported again.
        Assert.Equal(4, Lines(more, "PlayGames ReportProgress"));
        Assert.Equal("6", SaveSys.getString("CURRENT_LEVEL", ""));

        string second = Out(() =>                                       // a second start (the server keeps no level): level 6 again
        {
            PlayerLoop.Reset();
            StartVillage();
            // The check of every level runs 10 s after sign-in, so this new start must still be
            // before that point.
            Assert.True(Time.time < 10);
            RaiseToLevel6();
            PlayerLoop.RealTime = false;
            RunUntil(() => Time.time > 11, 400);                        // the check of every level, 10 s after the sign-in, finds them unlocked
        });
        // Every achievement is already unlocked, so the second run reports none, in any letter
        // case.
        Assert.DoesNotContain("report progress", second, StringComparison.OrdinalIgnoreCase);
    }

    // The experience to the next level, each time, up to level 6.
    static void RaiseToLevel6()
    {
        // Each step adds the level's MaxExp minus the current XP, exactly enough to reach the next
        // level.
        for (int level = Main.getPlayerInfo().getPlayerLevel(); level < 6; level++)
            Main.getResourceM().modifyCurrentValue(EResource.EXPERIENCE, PowerLevelExperienceModel.FindByName(level.ToString()).MaxExp - Main.getPlayerInfo().getPlayerXP());
        Assert.Equal(6, Main.getPlayerInfo().getPlayerLevel());
    }

    static string Out(Action run)
    {
        // Console output is redirected into a buffer while run executes, and the old writer is
        // restored even if run throws.
        var old = Console.Out;
        var sw = new System.IO.StringWriter();
        Console.SetOut(sw);
        try { run(); }
        finally { Console.SetOut(old); }
        return sw.ToString();
    }

    /// <summary>
    /// Counts the log lines that contain what, so several hits on one line count once.
    /// </summary>
    static int Lines(string log, string what) => log.Split('\n').Count(l => l.Contains(what));
}
