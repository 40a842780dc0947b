// The scene that Unity would load: its root objects, made as blank placeholders with the components and
// inspector fields that the game's classes expect (scenes are engine assets and are not written). A placeholder
// gives blank children for what is looked up or referenced in the inspector; what the scene wires between
// objects (shared references, the buttons' onClick) is set here.
using System;
using System.Collections.Generic;
using System.Reflection;
using GarnoVik.Data;
using GarnoVik.Game;
using GarnoVik.Loading;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scene
{
    /// <summary>Makes the scene's root objects, in the order the scene holds them.</summary>
    public static void Build()
    {
        UnityEngine.SceneManagement.SceneManager.sceneBuilder = i => Build();
        var camera = Camera.main;
        camera.gameObject.AddComponent<TouchCameraInertiaTest>();

        Make("StartGameFlow", typeof(StartGameFlow));
        Make("GarnoVikGameClientStatus", typeof(GameClientStatus));
        Make("GarnoVikGameClient", typeof(GameClient));
        Make("GarnoVikGameClientSocket", typeof(GameClientSocket));
        var clouds = Make("Clouds", typeof(CloudsController), c =>
        {
            var cc = c.GetComponent<CloudsController>();
            cc._timeToRemove = 0.5f;
            cc._limitX = 20f;
        });
        Make("SceneManager", new[] { typeof(SceneManager), typeof(ScenesTransition) },
            c => c.GetComponent<ScenesTransition>()._clouds = clouds.GetComponent<CloudsController>());
        Make("ModalPanel", typeof(ModalPanel));
        Make("SpawnProtectionArea", typeof(SpawnProtectionArea));
        Make("BuildingTargetCrossPool", new Type[0]);
        Make("BattleMap", typeof(BattleMap), c => c.GetComponent<BattleMap>().grids = new[]
        {
            c.transform.Find("Grid1").GetComponent<SpriteRenderer>(), c.transform.Find("Grid2").GetComponent<SpriteRenderer>()
        });

        var both = Make("BothGUIManager", typeof(BothGUIManager), c =>
        {
            var b = c.GetComponent<BothGUIManager>();
            b._poolGUIContainer = c.transform.Find("PoolsContainer");
            b._prefabAlertMessages = Resources.Load<GameObject>("gui/AlertMessage");
        });
        Make("GUIManager", typeof(GUIManager), c =>
        {
            var g = c.GetComponent<GUIManager>();
            g._clouds = clouds.GetComponent<CloudsController>();
            g._poolGUIContainer = both.transform.Find("PoolsContainer");
        });
        var confirm = Make("ConfirmationDialog", typeof(GUIConfirmationDialog), null, both.transform);
        var dialog = confirm.GetComponent<GUIConfirmationDialog>();
        Click(confirm, "Dialog/Content/TwoButtons/ButtonAccept", dialog.clickInAccept);
        Click(confirm, "Dialog/Content/OneButton/Button", dialog.clickInAccept);
        Click(confirm, "Dialog/Content/TwoButtons/ButtonDecline", dialog.clickInReject);
        Click(confirm, "Background", dialog.clickInReject);
        Make("AlertMessages", typeof(GUIAlertMessageManager), c =>
        {
            var a = c.GetComponent<GUIAlertMessageManager>();
            a._timeToDisapear = 2f;
            a._distance = 40f;
        }, both.transform);

        Make("TouchController", typeof(TouchController), c =>
        {
            var t = c.GetComponent<TouchController>();
            t._cameraObject = camera.GetComponent<TouchCameraInertiaTest>();
            Make("TouchOnBattleMapEntity", typeof(TouchOnBattleMapEntity), d =>
            {
                var td = d.GetComponent<TouchOnBattleMapEntity>();
                td._priority = TouchController.Priority.BUILDING;
                td._always = true;
            }, c.transform);
            Make("TouchOnBigMap", typeof(TouchOnBigMap), d => d.GetComponent<TouchOnBigMap>()._whenBattleField.Add(EScene.BigMap), c.transform);
        });
        Make("GameApplication", typeof(GameApplication));
        BuildVillage();
        BuildArmy();
        BuildWorldMap();
        BuildBattle();
        BuildSocial();
        BuildProgress();
    }

    // The parts of the scene that each area of the game needs (host/Scene.<Area>.cs).
    static partial void BuildVillage();
    static partial void BuildArmy();
    static partial void BuildWorldMap();
    static partial void BuildBattle();
    static partial void BuildSocial();
    static partial void BuildProgress();

    /// <summary>The active root objects, in the order they were made.</summary>
    public static IEnumerable<GameObject> Roots() => PlayerLoop.Roots();

    static GameObject Make(string name, Type component, Action<GameObject> setFields = null, Transform parent = null)
        => Make(name, new[] { component }, setFields, parent);

    // An object of the scene: inactive while its components get their inspector fields, then active (Awake runs).
    static GameObject Make(string name, Type[] components, Action<GameObject> setFields = null, Transform parent = null)
    {
        var go = PlayerLoop.Placeholder(name);
        go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent);
        foreach (var c in components) Wire(go.AddComponent(c));
        setFields?.Invoke(go);
        go.SetActive(true);
        return go;
    }

    // The inspector's references to the game's own components: a prefab ("_prefab..." fields) is a blank asset
    // with that component; anything else is a child of that name holding it.
    static void Wire(Component c)
    {
        for (var t = c.GetType(); t != null && t.Assembly == typeof(GUIManager).Assembly; t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if ((!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || f.GetValue(c) != null
                    || !typeof(Component).IsAssignableFrom(f.FieldType) || f.FieldType.Assembly != typeof(GUIManager).Assembly || f.FieldType.IsAbstract) continue;
                GameObject holder = f.Name.ToLower().Contains("prefab") ? Resources.Load<GameObject>("gui/" + f.Name.TrimStart('_'))
                    : c.transform.Find(f.Name.TrimStart('_')).gameObject;
                f.SetValue(c, holder.GetComponent(f.FieldType));
            }
    }

    // What the scene's persistent onClick listeners do.
    static void Click(GameObject root, string path, UnityEngine.Events.UnityAction action)
        => root.transform.Find(path).GetComponent<Button>().onClick.AddListener(action);
}
