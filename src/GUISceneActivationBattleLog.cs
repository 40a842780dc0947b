/*
 * Hides this element after the scene loads when the main player has no stored replays, and never
 * switches it back on here.
 */
using UnityEngine;

//GUISceneActivationBattleLog
public class GUISceneActivationBattleLog : GUISceneActivation
{
    protected override void Awake()
    {
        base.Awake();
    }
    public override void sceneLoaded()
    {
        base.sceneLoaded();

        if (gameObject.activeSelf)
        {
            bool active = Singleton<DataPersistent>.Instance.getMainPlayer().getReplaySys().getReplays().Count > 0;

            if (!active)
            {
                gameObject.SetActive(active);
            }
        }
    }
}
