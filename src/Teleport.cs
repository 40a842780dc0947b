/*
 * Keeps a teleport trigger in the main player's trigger system in step with the sector rule at the
 * player's map cell, and fires the trigger system after a change of position. The constructor
 * hooks new big-map moves. When a main-player base move goes to a cell with a different sector
 * rule model, its arrival re-registers the trigger and fires. teleport sends CMD.Teleport; the
 * reply moves the player to the returned cell and does the same. The next map scene load then
 * cancels any current or claimable quest. dispose unhooks the move listener.
 */
using System;
using GarnoVik.Game;
using PelriTor.Framework.TriggerSys;

public class Teleport
{
    public delegate void StateChanged(bool active);
    public event StateChanged OnStateChanged;

    Player p;
    bool active;
    Trigger trigger;

    public Teleport(Player p)
    {
        active = false;


        Singleton<BigMap>.Instance.getMoveController().OnMoveAdded += handleOnMoveAdded;
        checkAndRegisterTeleportTrigger(p);
    }

    private void handleOnMoveAdded(MovableItem move)
    {
        if (move.moveInfo.moveTID == TID.TID_BIG_MAP_MOVABLE_BASE && move.moveInfo.isMainPlayer())
        {
            var origin = move.moveInfo.origin;
            var originRule = BigMapSectorRulesModel.getSectorRuleModel(origin);
            var dest = move.moveInfo.dest;
            var destRule = BigMapSectorRulesModel.getSectorRuleModel(dest);

            // Moves that stay under one sector rule model are ignored.
            if (originRule != destRule)
            {
                move.OnBigMapMoveArrivedAtDest += handleOnBigMapMoveArrivedAtDest;
            }
        }
    }
    void handleOnBigMapMoveArrivedAtDest(MovableItem move)
    {
        // Unsubscribes first, so each move reports its arrival once.
        move.OnBigMapMoveArrivedAtDest -= handleOnBigMapMoveArrivedAtDest;
        Player person = Singleton<DataPersistent>.Instance.getMainPlayer();
        checkAndRegisterTeleportTrigger(person);
        triggerTeleport();
    }

    public void setActive(bool active)
    {
        this.active = active;
        if (OnStateChanged != null)
            OnStateChanged(this.active);
    }

    public bool isActive()
    {
        return active;
    }

    // this mean player taps the exit portal, it teleports player now
    public void teleport()
    {
        // Subscribed before the command is sent, so the scene load that follows is caught. The
        // handler removes itself.
        Singleton<SceneManager>.Instance.OnMapSceneWasLoaded += onBigMapSceneWasLoaded;
        Client.sendCmd(CMD.Teleport, this.onCmdComplete);
    }

    void onCmdComplete(ClientAction clientAction)
    {
        var p = new Point();
        // If no cell can be read from the reply, the position is left unchanged, but the chapter
        // quest check still runs.
        if (BigMapExtensions.getCellFromRequest(ref p, clientAction))
        {
            setupNewPosition(p);
        }
        Singleton<DataPersistent>.Instance.getMainPlayer().getChapterPerArea().checkIfDoingChapterQuest();
    }
    void setupNewPosition(Point p)
    {
        Player currentPlayer = Singleton<DataPersistent>.Instance.getMainPlayer();
        currentPlayer.getPlayerInfo().setMapCell(p);

        BigMapExtensions.openBigMapAtCell(p);

        checkAndRegisterTeleportTrigger(currentPlayer);

        //we don't want the portal right now to be active, 
        //if player has arrived somewhere at a new sector, and is already on all requirements...
        //that mean every moment a player catches that sector, he will be teleporting more/and/more...
        triggerTeleport();
    }
    private void onBigMapSceneWasLoaded()
    {
        var qsys = Singleton<DataPersistent>.Instance.getMainPlayer().getChapterPerArea().getQuestSys();
        if (qsys.isDoingAQuest() || qsys.isThereAnyQuestToClaim())
        {
            qsys.cancelCurQuest();
        }
        
        Singleton<DataPersistent>.Instance.getMainPlayer().getChapterPerArea().checkIfDoingChapterQuest();
        Singleton<SceneManager>.Instance.OnMapSceneWasLoaded -= onBigMapSceneWasLoaded;
    }
    void checkAndRegisterTeleportTrigger(Player p)
    {
        var tsys = p.getTriggerSys();
        // Only one trigger is kept: the previous one is removed first. A cell whose rule has no
        // Action leaves no new trigger added.
        if (trigger != null)
        {
            tsys.removeTrigger(trigger);
        }
        int pLevel = p.getPlayerInfo().getPlayerLevel();
        Point pCell = p.getPlayerInfo().getMapCell();
        BigMapSectorRulesModel pCurrent = BigMapSectorRulesModel.getSectorRuleModel(pCell);
        if (!string.IsNullOrEmpty(pCurrent.Action))
        {
            var tc = new TriggerCondition(pCurrent.FireTeleportMinPlayerLevel, pCurrent.Action, string.Empty, -1, -1, pLevel);
            trigger = new Trigger(Connector.AND, new TeleportToNextAreaTR(), tc, true);
            tsys.addTrigger(trigger);
        }
    }

    void triggerTeleport()
    {
        // Deactivation is reported through OnStateChanged before the trigger system fires.
        setActive(false);
        Player pMain = Singleton<DataPersistent>.Instance.getMainPlayer();
        pMain.getTriggerSys().trigger(1073741824, string.Empty, -1, 1);
    }

    public void dispose()
    {
        Singleton<BigMap>.Instance.getMoveController().OnMoveAdded -= handleOnMoveAdded;
    }
};
