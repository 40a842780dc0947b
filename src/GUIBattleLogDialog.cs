using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GarnoVik.Replay;

/// <summary>
/// The battle log (GUIManager.showAttackHistory): a line (the _battleLogElementPrefab) for each
/// recorded battle of the main player, newest first, or the no-data notice. Showing it marks the
/// battles not seen yet as seen. A line's click watches that battle's replay: the replay scene, with the long log
/// asked from the server (GetReplay).
/// </summary>
public class GUIBattleLogDialog : GUIElement
{
    public GUIBattleLogElement _battleLogElementPrefab;

    private UIList _list;
    private GameObject _noData;
    private readonly List<GUIBattleLogElement> _elements = new List<GUIBattleLogElement>();

    protected override void Awake()
    {
        base.Awake();
        _list = transform.Find("Dialog/Content/ListContainer/Scroll/List").GetComponent<UIList>();
        _noData = transform.Find("Dialog/Content/NoData").gameObject;
        _GUIManager.setAttackHistory(this);
    }

    public override void show(bool addToPopUpOpen = true)
    {
        base.show(addToPopUpOpen);
        updateData();
    }

    public void updateData()
    {
        foreach (GUIBattleLogElement element in _elements)
            Destroy(element.gameObject);
        _elements.Clear();

        ReplaySys replaySys = Singleton<DataPersistent>.Instance.getMainPlayer().getReplaySys();
        List<ReplayLog> logs = replaySys.getReplays().OrderByDescending(log => log.getBattleCompleteTime()).ToList();
        for (int i = 0; i < logs.Count; i++)
        {
            GUIBattleLogElement element = Instantiate(_battleLogElementPrefab);
            element.init(this);
            element.updateData(logs[i]);
            element.transform.SetParent(_list.transform);
            element.transform.localScale = Vector3.one;
            _elements.Add(element);
        }
        _noData.SetActive(logs.Count == 0);
        _list.Reposition(false);
        _list.resize(0, 0);

        replaySys.setAllReplaysState(ReplayLog.State.NotSeen, ReplayLog.State.Seen);
    }

    public void watchReplay(ReplayLog log)
    {
        if (Singleton<SceneManager>.Instance.isLoadingScene())
            return;
        hide();
        GarnoVik.Game.GameClient client = GarnoVik.Game.Client.getClientSingleton();
        BattleMapScene scene = new BattleMapScene(log.getDefenderID(), EScene.Replay);
        scene.clientAction = new GarnoVik.Game.GetReplay(client, log.getID(), null);
        client.sendAction(scene.clientAction);
        Singleton<SceneManager>.Instance.loadBattleMapScene(scene);
    }
}
