using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What the player can do with the world-map node just selected (made by BigMapGraphNode.setSelected
/// on each change): attack and scout a camp or another player's base, support a clan mate's base,
/// move the village to the move-base marker. The node becomes the last visited
/// (BigMap.getLastVisitedNodeInfo). The options show as buttons of the panel NodeOptions under the
/// world map (a child per option, named after it, with its label); a click on one, like choose,
/// checks ActionConstraints and sends the army or the scout, opens the troop donation to the clan
/// mate, or asks to move the village there. When the army (the scout) waits at the node, its option
/// is to enter the battle (the scout) there: the attack (scout) scene of that base. Deselecting the
/// node hides the panel.
/// </summary>
public class PVEBigMapNodeSelected
{
    public enum Option { Attack, Scout, Support, MoveBase, EnterBattle, EnterScout }

    public const string PANEL = "NodeOptions";

    private static PVEBigMapNodeSelected current;

    private readonly BigMapGraphNode node;
    private readonly List<Option> options = new List<Option>();

    public PVEBigMapNodeSelected(BigMapGraphNode node)
    {
        this.node = node;
        if (!node.isSelected())
        {
            if (current != null && current.node == node)
            {
                current = null;
                showPanel(null);
            }
            return;
        }
        BigMapNodeInfo info = node.getBigMapNodeInfo();
        Singleton<BigMap>.Instance.setLastVisitedNodeInfo(info);
        findOptions(info);
        current = this;
        showPanel(this);
    }

    /// <summary>The selection whose options show, or null.</summary>
    public static PVEBigMapNodeSelected getCurrent()
    {
        return current;
    }

    public BigMapGraphNode getNode()
    {
        return node;
    }

    public IList<Option> getOptions()
    {
        return options;
    }

    /// <summary>Does the option if the node offers it and ActionConstraints let it; true when it was done.</summary>
    public bool choose(Option option)
    {
        if (node == null || !options.Contains(option))
            return false;
        BigMapNodeInfo info = node.getBigMapNodeInfo();
        Player p = Singleton<DataPersistent>.Instance.getMainPlayer();
        switch (option)
        {
            case Option.Attack:
                return ActionConstraints.checkCanSendAttack(info, true) && p.getAttackSys().sendArmyTo(info.ID, info.cell) != null;
            case Option.Scout:
                return ActionConstraints.checkCanSendScout(info, true) && p.getScoutSys().sendScout(info.ID, info.cell) != null;
            case Option.Support:
                if (!ActionConstraints.checkCanSendSupport(info, true))
                    return false;
                GUIElement dialog = Singleton<GUIManager>.Instance.getGUIElementyByName(GUIManager.Dialogs.DonateTroopDialog);
                if (dialog == null)
                    return false;
                dialog.GetComponent<GUIDonateTroopDialog>().setPlayerNameAndIdToRequest(info.playerName, info.ID);
                Singleton<GUIManager>.Instance.openDialog(GUIManager.Dialogs.DonateTroopDialog);
                return true;
            case Option.MoveBase:
                p.getBigMapMoveBaseSys().tryToMove();
                return true;
            case Option.EnterBattle:
            case Option.EnterScout:
                return enterBattleMap(info, option == Option.EnterBattle ? EScene.Attack : EScene.Scout);
        }
        return false;
    }

    /// <summary>
    /// The marker offers the move; a camp still standing and another player's base offer attack and
    /// scout, but a clan mate's base offers support; the player's own base, quest guys, scenery and
    /// the flag offer nothing.
    /// </summary>
    private void findOptions(BigMapNodeInfo info)
    {
        TID tid = info.model.TID;
        Player p = Singleton<DataPersistent>.Instance.getMainPlayer();
        if (tid == TID.TID_BIG_MAP_NODE_MOVE_BASE)
        {
            options.Add(Option.MoveBase);
            return;
        }
        if (info.ID == p.getPlayerInfo().getPlayerID())
            return;
        if (info.model.isPVE() && tid != TID.TID_BIG_MAP_NODE_PVE_DESTROYED && tid != TID.TID_BIG_MAP_NODE_PVE_RESPAWN)
        {
            addAttackAndScout(info);
        }
        else if (info.model.isPVP())
        {
            if (!string.IsNullOrEmpty(info.clanId) && p.getClanSys().belongsToMyClan(info.clanId))
                options.Add(Option.Support);
            else
            {
                addAttackAndScout(info);
            }
        }
    }

    /// <summary>Attack and scout send the army and the scout; once one waits at the node, entering its battle or scout takes their place.</summary>
    private void addAttackAndScout(BigMapNodeInfo info)
    {
        Player p = Singleton<DataPersistent>.Instance.getMainPlayer();
        options.Add(waitsAt(p.getAttackSys(), info) ? Option.EnterBattle : Option.Attack);
        options.Add(waitsAt(p.getScoutSys(), info) ? Option.EnterScout : Option.Scout);
    }

    private static bool waitsAt(UnitsSys sys, BigMapNodeInfo info)
    {
        BigMapUnitMoveInfo m = sys.getMoveInfo();
        return m != null && m.nodeDestinationID == info.ID && m.moveState == BigMapMoveInfo.MoveState.WaitAtDest;
    }

    /// <summary>The attack or scout scene of the node, with its base asked from the server (GetEnemyGameState).</summary>
    public static bool enterBattleMap(BigMapNodeInfo info, EScene mode)
    {
        if (Singleton<SceneManager>.Instance.isLoadingScene())
            return false;
        GarnoVik.Game.GameClient client = GarnoVik.Game.Client.getClientSingleton();
        BattleMapScene scene = new BattleMapScene(info.ID, mode);
        scene.clientAction = new GarnoVik.Game.GetEnemyGameState(client, info.ID, null);
        client.sendAction(scene.clientAction);
        Singleton<SceneManager>.Instance.loadBattleMapScene(scene);
        return true;
    }

    /// <summary>Shows the options of sel on the panel (made under the world map on first use); null hides it.</summary>
    private static void showPanel(PVEBigMapNodeSelected sel)
    {
        Transform map = Singleton<BigMap>.Instance.transform;
        Transform panel = map.Find(PANEL);
        if (panel == null)
        {
            panel = new GameObject(PANEL).transform;
            panel.SetParent(map, false);
        }
        foreach (Option o in Enum.GetValues(typeof(Option)))
        {
            Transform t = panel.Find(o.ToString());
            if (t == null)
            {
                t = new GameObject(o.ToString()).transform;
                t.SetParent(panel, false);
            }
            Button button = t.GetComponent<Button>();
            if (button == null)
                button = t.gameObject.AddComponent<Button>();
            Text label = t.GetComponent<Text>();
            if (label == null)
                label = t.gameObject.AddComponent<Text>();
            label.text = TextModel.findByNameAndReplaceLbs(labelOf(o));
            bool on = sel != null && sel.options.Contains(o);
            button.onClick.RemoveAllListeners();
            if (on)
            {
                Option chosen = o;
                button.onClick.AddListener(delegate { sel.choose(chosen); });
            }
            t.gameObject.SetActive(on);
        }
        panel.gameObject.SetActive(sel != null && sel.options.Count > 0);
    }

    private static TID labelOf(Option o)
    {
        switch (o)
        {
            case Option.Attack: return TID.TID_BUTTON_HEADER_ATTACK;
            case Option.Scout: return TID.TID_BUTTON_HEADER_SCOUT;
            case Option.Support: return TID.TID_BUTTON_HEADER_DONATE;
            case Option.EnterBattle: return TID.TID_BUTTON_HEADER_ENTER_BATTLE;
            case Option.EnterScout: return TID.TID_BUTTON_HEADER_ENTER_SCOUT;
            default: return TID.TID_BUTTON_HEADER_MOVE_BASE;
        }
    }
}
