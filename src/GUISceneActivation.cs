using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A piece of the screen GUI shown only in some scenes: each time a map scene has loaded it turns
/// itself on when the scene's open mode is in _activeScenes (an empty list: every scene) and off
/// otherwise. Subclasses refine that in sceneLoaded.
/// </summary>
public class GUISceneActivation : MonoBehaviour
{
    public List<EScene> _activeScenes;

    protected virtual void Awake()
    {
        Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded += sceneLoaded;
        Singleton<SceneManager>.Instance.OnMapSceneWasLoaded += sceneLoaded;
    }

    public virtual void sceneLoaded()
    {
        IScene scene = Singleton<SceneManager>.Instance.getCurScene();
        bool active = _activeScenes == null || _activeScenes.Count == 0 || (scene != null && _activeScenes.Contains(scene.getOpenMode()));
        gameObject.SetActive(active);
    }

    protected virtual void OnDestroy()
    {
        if (GarnoVik.Loading.StartGameFlow.reLoading || GameApplication.quitting)
            return;
        Singleton<SceneManager>.Instance.OnBattleMapSceneWasLoaded -= sceneLoaded;
        Singleton<SceneManager>.Instance.OnMapSceneWasLoaded -= sceneLoaded;
    }
}
