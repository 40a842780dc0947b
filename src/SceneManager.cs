using System.Collections;
using GarnoVik.Data;
using GarnoVik.Game;
using GarnoVik.Loading;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// The scene the game shows and the changes between scenes. A battle map scene (the main player's
/// village, an attack, a scout, a replay) loads a player's game state into the BattleMap: the main
/// player's is downloaded here (GetGameState), any other comes from the request the scene carries
/// (BattleMapScene.clientAction). The world map and the quest guy show over the battle map as it is: the
/// village stays loaded under the world map (isMainPlayerBattleMapSceneCached), so going home from there
/// does not load it again. Each change closes the ScenesTransition's clouds (a ScenesTransition on the
/// same object), raises the scene's start-loading event, loads, raises its loaded event, and opens them.
/// </summary>
public class SceneManager : Singleton<SceneManager>
{
    public delegate void Loaded();
    public delegate void StartLoading(IScene oldScene, IScene newScene);

    public event StartLoading OnBattleMapSceneStartLoading;
    public event Loaded OnBattleMapSceneWasLoaded;
    public event StartLoading OnMapSceneStartLoading;
    public event Loaded OnMapSceneWasLoaded;
    public event Loaded OnQuestGuySceneWasLoaded;

    private IScene curScene = new StartScene(string.Empty);
    private bool loading;
    private bool loadingForTheFirstTime = true;
    private bool mainPlayerBattleMapCached;
    private bool battleMapOpen;

    #region scene checks
    public IScene getCurScene()
    {
        return curScene;
    }

    public string getCurScenePlayerID()
    {
        return curScene.getPlayerID();
    }

    public bool isVillage()
    {
        return curScene.getOpenMode() == EScene.Village;
    }

    public bool isAttack()
    {
        return curScene.getOpenMode() == EScene.Attack;
    }

    public bool isScout()
    {
        return curScene.getOpenMode() == EScene.Scout;
    }

    public bool isReplay()
    {
        return curScene.getOpenMode() == EScene.Replay;
    }

    public bool isAttackOrReplay()
    {
        return isAttack() || isReplay();
    }

    public bool isBigMapScene()
    {
        return curScene.getOpenMode() == EScene.BigMap;
    }

    public bool isQuestGuy()
    {
        return curScene.getOpenMode() == EScene.QuestGuy;
    }

    /// <summary>True from the start until the first scene has loaded, and while a scene loads.</summary>
    public bool isLoadingScene()
    {
        return loading || curScene.getOpenMode() == EScene.Loading;
    }

    /// <summary>True until the main player's village has loaded once.</summary>
    public bool isLoadingForTheFirstTime()
    {
        return loadingForTheFirstTime;
    }

    /// <summary>True while the BattleMap holds the main player's village loaded before (e.g. under the world map).</summary>
    public bool isMainPlayerBattleMapSceneCached()
    {
        return mainPlayerBattleMapCached;
    }
    #endregion

    #region loading
    /// <summary>Shows the main player's village: loaded from the server, or as it is when cached.</summary>
    public void loadMainPlayerGameState()
    {
        loadBattleMapScene(new BattleMapScene(Client.getClientSingleton().getID(), EScene.Village));
    }

    /// <summary>
    /// Shows a battle map scene. Its state is the answer to scene.clientAction (sent by the caller), or,
    /// without one, the main player's state downloaded here. Ignored while another scene loads.
    /// </summary>
    public void loadBattleMapScene(BattleMapScene scene)
    {
        if (loading)
        {
            return;
        }
        loading = true;
        StartCoroutine(loadBattleMapSceneCo(scene));
    }

    public void loadBigMapScene()
    {
        if (loading)
        {
            return;
        }
        loading = true;
        StartCoroutine(loadMapSceneCo(new BigMapScene(Client.getClientSingleton().getID())));
    }

    public void loadQuestGuyScene()
    {
        if (loading)
        {
            return;
        }
        loading = true;
        StartCoroutine(loadMapSceneCo(new QuestGuyScene(Client.getClientSingleton().getID())));
    }

    private IEnumerator loadBattleMapSceneCo(BattleMapScene scene)
    {
        IScene oldScene = curScene;
        bool cached = scene.getOpenMode() == EScene.Village && mainPlayerBattleMapCached;
        if (OnBattleMapSceneStartLoading != null)
        {
            OnBattleMapSceneStartLoading(oldScene, scene);
        }
        ScenesTransition transition = GetComponent<ScenesTransition>();
        if (transition != null)
        {
            yield return transition.close();
        }

        if (!cached)
        {
            ClientAction action = scene.clientAction;
            if (action == null)
            {
                GameClient client = Client.getClientSingleton();
                action = new GetGameState(client, null);
                client.sendAction(action);
            }
            bool answered = action.getStatus() != 0;
            ClientAction.ActionComplete onAnswer = delegate (ClientAction a) { answered = true; };
            action.OnActionComplete += onAnswer;
            while (!answered)
            {
                yield return null;
            }
            action.OnActionComplete -= onAnswer;
            if (!action.success() || action.getResponse() == null)
            {
                loading = false;
                showLoadError();
                yield break;
            }

            mainPlayerBattleMapCached = false;
            curScene = scene;
            BattleMap battleMap = Singleton<BattleMap>.Instance;
            if (battleMapOpen)
            {
                battleMap.onGameClose();
            }
            battleMap.onGameOpen();
            battleMapOpen = true;
            Singleton<BuildingManager>.Instance.init(isVillage());
            Singleton<JSONManager>.Instance.loadPlayerGameState(action.getResponse());
        }
        else
        {
            curScene = scene;
        }

        loading = false;
        if (OnBattleMapSceneWasLoaded != null)
        {
            OnBattleMapSceneWasLoaded();
        }
        initTouch();
        mainPlayerBattleMapCached = isVillage();
        loadingForTheFirstTime = false;
        if (transition != null)
        {
            yield return transition.open();
        }
    }

    /// <summary>The world map or the quest guy, shown over the battle map as it is.</summary>
    private IEnumerator loadMapSceneCo(IScene scene)
    {
        IScene oldScene = curScene;
        bool isBigMap = scene.getOpenMode() == EScene.BigMap;
        if (isBigMap && OnMapSceneStartLoading != null)
        {
            OnMapSceneStartLoading(oldScene, scene);
        }
        ScenesTransition transition = GetComponent<ScenesTransition>();
        if (transition != null)
        {
            yield return transition.close();
        }
        curScene = scene;
        loading = false;
        if (isBigMap)
        {
            if (OnMapSceneWasLoaded != null)
            {
                OnMapSceneWasLoaded();
            }
        }
        else if (OnQuestGuySceneWasLoaded != null)
        {
            OnQuestGuySceneWasLoaded();
        }
        initTouch();
        if (transition != null)
        {
            yield return transition.open();
        }
    }

    /// <summary>
    /// The touch listeners register for the scene that has loaded. The world map's listener is looked up by name
    /// first, while it is still active: init turns it off outside the world map, and the world map's nodes ask for it.
    /// </summary>
    private void initTouch()
    {
        Singleton<TouchController>.Instance.getTouchOnBigMap();
        Singleton<TouchController>.Instance.init();
    }

    /// <summary>A state that could not be had: the connection error prompt, whose button starts the game again.</summary>
    private void showLoadError()
    {
        Singleton<ModalPanel>.Instance.Choice(
            TextModel.findByNameAndReplaceLbs(TID.TID_NOTIFICATION_CONNECTION_ERROR_TITLE_TEXT),
            TextModel.findByNameAndReplaceLbs(TID.TID_NOTIFICATION_CONNECTION_ERROR_BODY_TEXT),
            TextModel.findByNameAndReplaceLbs(TID.TID_NOTIFICATION_CONNECTION_ERROR_BTN_TEXT),
            () => Singleton<StartGameFlow>.Instance.reload());
    }
    #endregion
}
