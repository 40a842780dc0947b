/*
 * Shows this element only while the main player's stone capacity is above zero. Outside attacks it
 * waits for the main player to load. If capacity is still zero or less at that point, it listens
 * for stone changes so the element appears once capacity arrives. Both handlers are removed again
 * on destroy.
 */
using UnityEngine;


using TMPro;

//GUISceneActivationStonesCounter
public class GUISceneActivationStonesCounter : GUISceneActivation
{
    protected override void Awake()
    {
        base.Awake();

        if (!Singleton<SceneManager>.Instance.isAttack())
        {
            // Removing first keeps at most one copy of this handler on the singleton.
            Singleton<DataPersistent>.Instance.OnPlayerWasLoaded -= onPlayerLoaded;
            Singleton<DataPersistent>.Instance.OnPlayerWasLoaded += onPlayerLoaded;
        }
    }

    private void onPlayerLoaded(Player p, bool mainP)
    {
        if (mainP)
        {
            // A player who already has stone capacity needs no listener; sceneLoaded sets the
            // initial state.
            if (Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().getMaxValue(EResource.STONES) <= 0)
            {
                p.getResourceM().removeListener(EResource.STONES, onChangeInStones);
                p.getResourceM().addListener(EResource.STONES, onChangeInStones);
            }
        }
    }
    public override void sceneLoaded()
    {
        base.sceneLoaded();

        if (gameObject.activeSelf)
        {
            bool active = Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().getMaxValue(EResource.STONES) > 0;

            gameObject.SetActive(active);
        }
    }

    private void onChangeInStones(int currentValue, int maxValue)
    {
        // Every stone update sets visibility from capacity, so a capacity that drops back to zero
        // hides the element again.
        bool active = maxValue > 0;
        if (gameObject != null)
        {
            gameObject.SetActive(active);
        }
    }
    private void OnDestroy()
    {
        if (Singleton<DataPersistent>.Instance != null && Singleton<DataPersistent>.Instance.getMainPlayer() != null)
        {
            Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().removeListener(EResource.STONES, onChangeInStones);
        }
        if (Singleton<DataPersistent>.Instance != null)
        {
            Singleton<DataPersistent>.Instance.OnPlayerWasLoaded -= onPlayerLoaded;
        }
        base.OnDestroy();
    }
}
