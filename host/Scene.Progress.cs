// The progress part of the scene: the HUD's achievements button (its badge counts what can be claimed; its onClick
// opens the dialog by name) and the achievements dialog, whose scroll holds a pool of rows with their claim buttons;
// the quest log button and the quest dialog with its claim button; the game service's sign-in (GoogleSDKManager);
// the tutorial ("Tutorial": its director with every step, the screen widgets under "GUI", the world ones under
// "WorldGUI"), made for a new player and when the saved step (TUTURIAL_STEPS) is not the end.
using System;
using UnityEngine;

public static partial class Scene
{
    static partial void BuildProgress()
    {
        var gui = GameObject.Find("GUIManager");
        var g = gui.GetComponent<GUIManager>();

        Make("AchievementDialog", typeof(GUIAchievementDialog), c =>
        {
            var dialog = c.GetComponent<GUIAchievementDialog>();
            var rows = c.transform.Find("Dialog/Content/Bot/Scroll").gameObject.AddComponent<UIInfiniteScroll>();
            rows.content = rows.transform.Find("Content").gameObject.AddComponent<RectTransform>();
            for (int i = 0; i < 5; i++) rows.content.Find("Achievement" + i).gameObject.AddComponent<GUIAchievementElement>();
            rows.onUpdateElement.AddListener(dialog.updateScroll);
            foreach (Transform row in rows.content)
            {
                var element = row.GetComponent<GUIAchievementElement>();
                Click(row.gameObject, "ClaimButton", element.clickInClaim);
            }
            // The dialog closes with its fade-out (isHiding meanwhile).
            Click(c, "Dialog/CloseButton", () => dialog.hide(0.3f));
        }, gui.transform);
        var hud = gui.transform.Find("HUD").gameObject;
        Make("AchievementsButton", typeof(GUIAchievementButton), null, hud.transform.Find("Counters/LefttTopCounters"));
        Click(hud, "Counters/LefttTopCounters/AchievementsButton", () => g.openDialog("AchievementDialog"));
        // The quest log button opens the quest dialog, where a finished quest is claimed.
        Click(hud, "Buttons/QuestLogButton", g.showQuestDialog);
        Make("ChapterInfoDialog", typeof(GUIChapterInfoDialog), c =>
        {
            var dialog = c.GetComponent<GUIChapterInfoDialog>();
            Click(c, "Dialog/Content/ClaimButton", dialog.clickInClaim);
            Click(c, "Dialog/CloseButton", dialog.hide);
        }, gui.transform);
        // The platform's game service: the player signs in as the scene wakes.
        Make("GoogleSDKManager", typeof(GoogleSDKManager));

        // A new player's tutorial is there from the start: its first battle begins as the game's state loads. A later
        // step resumes once the player's village has loaded (in Unity it comes with the game's scene, after the loading
        // one), since its steps read the village as they start.
        int step = int.Parse(SaveSys.getString(SaveSys.Persistent.TUTURIAL_STEPS.ToString(), ((int)TutorialDirector.TutorialStates.battle).ToString()));
        if (step <= (int)TutorialDirector.TutorialStates.battle)
            BuildTutorial();
        else if (step < (int)TutorialDirector.TutorialStates.Finish)
            SceneManager.Instance.OnBattleMapSceneWasLoaded += BuildTutorial;
    }

    static void BuildTutorial()
    {
        SceneManager.Instance.OnBattleMapSceneWasLoaded -= BuildTutorial;
        var tutorial = Make("Tutorial", new Type[0]);
        Make("GUI", new Type[0], c =>
        {
            Widget<TutorialGUIBackground>(c, "Background", 0.3f);
            foreach (var box in new[] { "TextBox", "TextBoxRight" })
            {
                Widget<TutorialGUI>(c, "Images/" + box, 0.3f);
                Widget<TutorialGUIFloatingText>(c, "Images/" + box + "/Text", 0f);
            }
            foreach (var guy in new[] { "oldGuy", "oldGuyCaged", "oldGuyRight" }) Widget<TutorialGUI>(c, "Images/" + guy, 0.3f);
            Widget<TutorialGUIArrowScreen>(c, "Images/arrow", 0.3f);
            Widget<TutorialGUIHandScreen>(c, "Images/Hand", 0.3f).gameObject.AddComponent<TutorialGUIHandScreenHoldBarbarianButton>();
            Widget<TutorialGUI>(c, "Images/HandSpell", 0.3f);
            Widget<TutorialGUIFloatingText>(c, "Images/FloatingText", 0.3f);
            c.transform.Find("TutorialSetNameDialog").gameObject.AddComponent<TutorialSetNameDialog>();
        }, tutorial.transform);
        Make("WorldGUI", new Type[0], c =>
        {
            Widget<TutorialGUIArrowScreen>(c, "arrow", 0.3f);
            var hand = Widget<TutorialGUIHand>(c, "Hand", 0.3f).gameObject;
            hand.AddComponent<TutorialGUIHandSpell>();
            hand.AddComponent<TutorialGUIHandSpawnUnitsNew>();
            for (int i = 1; i <= 3; i++) Widget<TutorialGUI>(c, "HandSwipe0" + i, 0.3f);
        }, tutorial.transform);
        var director = Make("TutorialDirector", new[] { typeof(TutorialDirector), typeof(TutorialBattle), typeof(TutorialBigMap),
            typeof(TutorialVillageTrainArmy), typeof(TutorialVillageRechargeMana), typeof(TutorialVillageBuildTower),
            typeof(TutorialVillageSetNameTutorial), typeof(TutorialVillageAchievementTutorial), typeof(TutorialVillageEndingTutorial) }, c =>
        {
            var d = c.GetComponent<TutorialDirector>();
            d._refX = 1280f;
            d._refY = 720f;
        }, tutorial.transform).GetComponent<TutorialDirector>();
        // Taps on the background, the text boxes and the old man move the talk on.
        Click(tutorial, "GUI/Background", director.clickInBackground);
        foreach (var box in new[] { "TextBox", "TextBoxRight" }) Click(tutorial, "GUI/Images/" + box, director.clickInTextBox);
        foreach (var guy in new[] { "oldGuy", "oldGuyCaged", "oldGuyRight" }) Click(tutorial, "GUI/Images/" + guy, director.clickInOldGuy);
    }

    static T Widget<T>(GameObject root, string path, float animation) where T : TutorialGUI
    {
        var widget = root.transform.Find(path).gameObject.AddComponent<T>();
        widget._animationDuration = animation;
        return widget;
    }
}
