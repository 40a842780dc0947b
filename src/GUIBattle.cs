using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The screen of an attack, a scout and a replay (shown in the scenes of _activeScenes): the clock ("Time": the
/// pre-battle countdown, then the battle's time left), the stars, the destruction and the loot won so far, and in an
/// attack a button per attack item ("Items/&lt;index&gt;": its name and what is left, a spell its mana cost, "> "
/// before the selected one; a click selects it for the next tap on the field, TouchOnBattleField) and the mana left.
/// The end button ends the attack; at the end the result shows ("Result": stars, destruction, loot, crowns won) with
/// the return button, which goes back to the world map (a replay: to the village). A scout shows only the return
/// button. The view opens on the middle of the field, as the village's does.
/// </summary>
public class GUIBattle : GUISceneActivation
{
    private BattleManager _battle;
    private readonly List<Text> _items = new List<Text>();

    public override void sceneLoaded()
    {
        base.sceneLoaded();
        _battle = gameObject.activeSelf ? Singleton<BattleMap>.Instance.getAttackManager() : null;
        if (_battle == null && !Singleton<SceneManager>.Instance.isVillage())
            return;
        // A battle opens on the middle of the field, zoomed out, as the village does (also back from the world map).
        GridSpace grid = Constants.BATTLE_MAP_GRID_SPACE;
        TouchCameraInertiaTest view = Camera.main.GetComponent<TouchCameraInertiaTest>();
        view.moveCameraToPosition(grid.origin + (grid.xStep * grid.numCols + grid.yStep * grid.numRows) * 0.5f);
        view.setFinalOrtographicSize(8f, true);
        if (_battle == null)
            return;
        makeItemButtons();
        if (_battle.getBattleController() != null)
            _battle.getBattleController().OnEndBattle += onEndBattle;
        show("Result", false);
        foreach (string stat in new[] { "Time", "Stars", "Destruction", "Gold", "Food" })
            show(stat, !Singleton<SceneManager>.Instance.isScout());
        show("EndButton", Singleton<SceneManager>.Instance.isAttack());
        show("ReturnButton", !Singleton<SceneManager>.Instance.isAttack());
        label("EndButton", TextModel.findByNameAndReplaceLbs(TID.TID_TEXT_END_BATTLE));
        label("ReturnButton", TextModel.findByNameAndReplaceLbs(Singleton<SceneManager>.Instance.isReplay() ? TID.TID_END_DIALOG_RETURN_HOME : TID.TID_TEXT_GO_TO_MAP));
        Update();
    }

    /// <summary>The clock, the figures and the items as they are now.</summary>
    void Update()
    {
        if (_battle == null || Singleton<BattleMap>.Instance.getAttackManager() != _battle)
            return;
        BattleController ctrl = _battle.getBattleController();
        BattleInfo info = ctrl.getBattleInfo();
        KeyValuePair<string, string> left = new KeyValuePair<string, string>("<time>", TimeUtils.getTimeString(Mathf.CeilToInt(ctrl.getTimeLeft())));
        if (Singleton<SceneManager>.Instance.isScout())
            return;
        label("Time", ctrl.isBattleEnded() ? "" : TextModel.findByNameAndReplaceLbs(ctrl.isBattleStarted() ? TID.TID_TEXT_BATTLE_END_IN : TID.TID_TEXT_SEND_ARMY, left));
        label("Stars", info.getCurStars().ToString());
        label("Destruction", Mathf.RoundToInt(info.getCurPercentageDestroyed() * 100f) + "%");
        label("Gold", info.getCurResourceReward(EResource.GOLD).ToString());
        label("Food", info.getCurResourceReward(EResource.FOOD).ToString());
        AttackItems items = _battle.getAttackItems();
        if (_items.Count > 0)
            label("Mana", items.getCurrentMana().ToString());
        for (int i = 0; i < _items.Count; i++)
            _items[i].text = (items.getItemSelected() == items.getItems()[i] ? "> " : "") + itemText(items.getItems()[i]);
    }

    /// <summary>The attack item index is chosen for the next tap on the field.</summary>
    public void clickInItem(int index)
    {
        if (_battle != null && _battle.getAttackItems() != null && index < _battle.getAttackItems().getItems().Count)
            _battle.getAttackItems().selectItem(index);
    }

    public void clickInEnd()
    {
        if (_battle != null && Singleton<SceneManager>.Instance.isAttack())
            _battle.getBattleController().endTheBattle();
    }

    /// <summary>Back to the world map (from a replay: to the village).</summary>
    public void clickInReturn()
    {
        if (Singleton<SceneManager>.Instance.isReplay())
            Singleton<GUIManager>.Instance.clickInHomekbutton();
        else
            Singleton<GUIManager>.Instance.clickInMapButton();
    }

    private void onEndBattle()
    {
        BattleController ctrl = _battle.getBattleController();
        ctrl.OnEndBattle -= onEndBattle;
        BattleInfo info = ctrl.getBattleInfo();
        int crownsWon = 0;
        if (_battle.getBattleMode() is BattleScoutMode && Singleton<SceneManager>.Instance.isAttack())
        {
            int mine = Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getCrowns();
            int after, defenderAfter;
            BattleUtils.calculateCrownsAfterBattle(((BattleScoutMode)_battle.getBattleMode()).getNodeInfo().model, mine,
                Singleton<DataPersistent>.Instance.getPlayerOfTheBattleMap().getPlayerInfo().getCrowns(), info.getCurStars(), out after, out defenderAfter);
            crownsWon = after - mine;
        }
        show("Result", true);
        label("Result/Stars", info.getCurStars().ToString());
        label("Result/Destruction", TextModel.findByNameAndReplaceLbs(TID.TID_TEXT_TOTAL_DESTRUCTION) + " " + Mathf.RoundToInt(info.getCurPercentageDestroyed() * 100f) + "%");
        label("Result/Gold", info.getCurResourceReward(EResource.GOLD).ToString());
        label("Result/Food", info.getCurResourceReward(EResource.FOOD).ToString());
        label("Result/Crowns", (crownsWon > 0 ? "+" : "") + crownsWon);
        show("EndButton", false);
        show("ReturnButton", true);
    }

    /// <summary>A button per attack item of an attack, made under "Items" (none in a scout or a replay).</summary>
    private void makeItemButtons()
    {
        Transform parent = transform.Find("Items");
        foreach (Transform child in parent)
            Destroy(child.gameObject);
        _items.Clear();
        AttackItems items = _battle.getAttackItems();
        if (items == null || !Singleton<SceneManager>.Instance.isAttack())
            return;
        for (int i = 0; i < items.getItems().Count; i++)
        {
            GameObject go = new GameObject(i.ToString());
            go.transform.SetParent(parent, false);
            int index = i;
            go.AddComponent<Button>().onClick.AddListener(delegate { clickInItem(index); });
            _items.Add(go.AddComponent<Text>());
        }
    }

    private static string itemText(AttackItem item)
    {
        if (item.getAttackItemTID() == TID.TID_ATTACK_ITEM_SPELL)
            return BaseModel<SpellModel>.getByTID(item.getTID(), item.getLevel()).Name + " (" + item.getManaCost() + ")";
        string name = item.getAttackItemTID() == TID.TID_ATTACK_ITEM_SQUAD ? TextModel.findByNameAndReplaceLbs(TID.TID_ATTACK_ITEM_SQUAD)
            : BaseModel<UnitModel>.getByTID(item.getTID(), item.getLevel()).Name;
        return name + " x" + (item.getStartCount() - item.getSpawnCount());
    }

    private void label(string path, string text)
    {
        transform.Find(path).GetComponent<Text>().text = text;
    }

    private void show(string path, bool on)
    {
        transform.Find(path).gameObject.SetActive(on);
    }
}
