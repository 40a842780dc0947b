// The battle's part of the scene: the attacker's taps on the field (in the attack scene), the battle screen with its
// end and return buttons (attack, scout, replay), the battle log with its button (village) and the defense alert.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scene
{
    static partial void BuildBattle()
    {
        var touch = GameObject.Find("TouchController").transform;
        // The village's taps on its entities listen in the village only: in a battle a tap puts the attack item down.
        var entityTouch = touch.Find("TouchOnBattleMapEntity").GetComponent<TouchOnBattleMapEntity>();
        entityTouch._always = false;
        entityTouch._whenBattleField.Add(EScene.Village);
        Make("TouchOnBattleField", typeof(TouchOnBattleField), c =>
        {
            var t = c.GetComponent<TouchOnBattleField>();
            t._priority = TouchController.Priority.SPAWN;
            t._whenBattleField.Add(EScene.Attack);
        }, touch);

        var gui = GameObject.Find("GUIManager");
        var battle = Make("Battle", typeof(GUIBattle), c => c.GetComponent<GUIBattle>()._activeScenes = new List<EScene> { EScene.Attack, EScene.Scout, EScene.Replay }, gui.transform);
        Click(battle, "EndButton", battle.GetComponent<GUIBattle>().clickInEnd);
        Click(battle, "ReturnButton", battle.GetComponent<GUIBattle>().clickInReturn);

        var log = Make("BattleLogDialog", typeof(GUIBattleLogDialog), null, gui.transform);
        Click(log, "Dialog/CloseButton", log.GetComponent<GUIBattleLogDialog>().hide);
        var logButton = Make("BattleLogButton", typeof(GUISceneActivationBattleLog), c => c.GetComponent<GUISceneActivationBattleLog>()._activeScenes = new List<EScene> { EScene.Village }, gui.transform.Find("HUD/Buttons"));
        logButton.GetComponent<Button>().onClick.AddListener(gui.GetComponent<GUIManager>().showAttackHistory);

        var alert = Make("AlertBattleLog", typeof(GUIAlertBattleLog), null, gui.transform);
        Click(alert, "Dialog/Content/OkButton", alert.GetComponent<GUIAlertBattleLog>().clickInOk);
    }
}
