/*
 * Drives the main player's base move on the big map. A placeholder node with ID "-1000" marks the
 * chosen cell. tryToMove checks the action constraints and the cooldown and then shows a
 * confirmation dialog. Accepting cancels the player's other moves, sends a base move carrying one
 * donkey, replaces the placeholder with a flag node "-1001" at the destination and starts the
 * cooldown. Paying gems clears the cooldown and runs tryToMove again. It builds on UnitsSys for
 * sending units, moveInfo and cancelMove.
 */
using GarnoVik.Game;
using UnityEngine;

/*
    MoveBaseSys manages how move base.

    Godfather: UnitsSys
*/
public class MoveBaseSys : UnitsSys
{
    /// <summary>
    /// Absolute time in seconds when the cooldown ends; it is set on accept and reset to 0 after
    /// paying or when the move is being canceled.
    /// </summary>
    private int coldDownCompleteTime;
    /// <summary>
    /// Recomputed on each selection and read through isAValidCellToMove.
    /// </summary>
    private bool validCellToMove;

    public MoveBaseSys(int coldDownTime) : base(TID.TID_BIG_MAP_MOVABLE_BASE)
    {
        coldDownCompleteTime = coldDownTime;
    }

    public MoveBaseSys() : base(TID.TID_BIG_MAP_MOVABLE_BASE)
    {
        coldDownCompleteTime = 0;
    }


    //Move Base
    public BigMapGraphNode createMoveBaseSelectionNode(Vector2 worldPos)
    {
        Point cellPos = GridExtensions.worldSpaceToGridSpace(worldPos, Constants.BIG_MAP_GRID_SPACE);
        // The cell is valid when BigMapNodeExtensions finds no neighbouring node for it, with the
        // player's current cell also passed in.
        validCellToMove = !BigMapNodeExtensions.isThereAnyNeighbourNodeAt(cellPos, Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getMapCell());

        // Removing first keeps at most one "-1000" node, because every later lookup finds the
        // placeholder by that ID.
        removeMoveBaseNode(); //Only one node till selected

        //Create MoveBaseNode
        BigMapNodeInfo nodeInfo = createNodeInfo((-1000).ToString(), TID.TID_BIG_MAP_NODE_MOVE_BASE, cellPos);
        BigMapGraphNode nodeWorldGraph = Singleton<BigMap>.Instance.createAndAddBigMapNode(nodeInfo);
        nodeWorldGraph.setSelected(true);
        return nodeWorldGraph;
    }

    private BigMapGraphNode createNodeFlag(Point destCell)
    {
        BigMapNodeInfo nodeInfo = createNodeInfo((-1001).ToString(), TID.TID_BIG_MAP_NODE_FLAG, destCell);
        BigMapGraphNode nodeWorldGraph = Singleton<BigMap>.Instance.createAndAddBigMapNode(nodeInfo);
        return nodeWorldGraph;
    }


    public void removeMoveBaseNode()
    {
        BigMapNodeInfo nodeInfo = Singleton<BigMap>.Instance.getGraph().getNodeInfo((-1000).ToString());
        if (nodeInfo != null)
        {
            Singleton<BigMap>.Instance.getGraph().removeRepresentationOrDestroyNode(nodeInfo.ID);
        }
    }

    public void removeAnyFlagNode(Point cell)
    {
        BigMapNodeInfo nodeInfo = Singleton<BigMap>.Instance.getGraph().getNodeInfo(cell);
        if (nodeInfo != null)
        {
            Singleton<BigMap>.Instance.getGraph().removeRepresentationOrDestroyNode(nodeInfo.ID);
        }
    }


    //COLDDOWN MOVE BASE
    public int gemsForColdDownSec()
    {
        return GlobalsModel.getGemsForTime(getRemainingColdDownSec());
    }

    public float getRemainingColdDownSec()
    {
        return SingletonEntity<GlobalTimePlanner>.Instance.remainingTimeSec(coldDownCompleteTime);
    }

    //PayingGem
    private void payGemsForMove()
    {
        // Only when the gems are spent is the server told, the cooldown cleared and tryToMove
        // rerun; with the cooldown now complete, it shows the move confirmation.
        if (Singleton<GUIManager>.Instance.spendGems(gemsForColdDownSec()))
        {
            Client.sendCmd(CMD.FinishNowMoveBaseColdDownTime);
            coldDownCompleteTime = 0;
            tryToMove();
        }

    }


    //Try to move, show confirmation
    public void tryToMove()
    {
        Player mainPlayer = Singleton<DataPersistent>.Instance.getMainPlayer();
        BigMapNodeInfo nodeInfo = Singleton<BigMap>.Instance.getGraph().getNodeInfo((-1000).ToString());
        // If the constraints fail, no dialog is shown.
        if (ActionConstraints.checkCanSendMoveBaseInfo(nodeInfo, this, mainPlayer.getScoutSys(), mainPlayer.getAttackSys(), mainPlayer.getSupportSys()))
        {
            bool coldDownFinish = SingletonEntity<GlobalTimePlanner>.Instance.isComplete(coldDownCompleteTime);
            if (!coldDownFinish)
            {
                GUIConfirmationDialogInfo dialog = new GUIConfirmationDialogInfo();
                dialog.headerText = TID.TID_TEXT_BIG_MAP_BASE_MOVE_CONFIRMATION_COLDDOWN_NOT_FINISH_HEADER;
                dialog.mainText = TID.TID_TEXT_BIG_MAP_BASE_MOVE_CONFIRMATION_COLDDOWN_NOT_FINISH;
                dialog.mainTextParameters.Add(new System.Collections.Generic.KeyValuePair<string, string>("<count>", gemsForColdDownSec().ToString()));
                // The price is passed as delegates, so the dialog can re-read it while the
                // remaining time shrinks.
                dialog.methodUpdateText = gemsForColdDownSec;
                dialog.acceptMethod = payGemsForMove;
                dialog.updateText = true;
                dialog.buttonAmountMethod = gemsForColdDownSec;
                Singleton<BothGUIManager>.Instance.showConfirmationDialog(dialog);
            }
            else
            {
                Point cell = nodeInfo.cell;
                // The quest-cancel wording is used when moving from the current cell to the chosen
                // cell needs a quest canceled.
                bool cancelQuest = mainPlayer.getChapterPerArea().needToCancelQuest(mainPlayer.getPlayerInfo().getMapCell(), cell);
                TID TIDtext;
                if (cancelQuest)
                {
                    TIDtext = TID.TID_TEXT_BIG_MAP_COMFIRMATION_BASE_MOVE_QUEST_CANCEL;
                }
                else
                {
                    TIDtext = TID.TID_TEXT_BIG_MAP_COMFIRMATION_BASE_MOVE;
                }
                GUIConfirmationDialogInfo dialog = new GUIConfirmationDialogInfo();

                dialog.oneButton = false;
                dialog.headerText = TID.TID_TEXT_BIG_MAP_COMFIRMATION_BASE_MOVE_HEADER;
                dialog.mainText = TIDtext;
                dialog.mainTextParameters.Add(new System.Collections.Generic.KeyValuePair<string, string>("<x>", cell.x.ToString()));
                dialog.mainTextParameters.Add(new System.Collections.Generic.KeyValuePair<string, string>("<y>", cell.y.ToString()));
                dialog.acceptMethod = onAcceptCreateMove;
                dialog.cancelMethod = onConfirmationCancel;
                Singleton<BothGUIManager>.Instance.showConfirmationDialog(dialog);
            }
        }
    }

    private void onAcceptCreateMove()
    {
        BigMapNodeInfo nodeInfo = Singleton<BigMap>.Instance.getGraph().getNodeInfo((-1000).ToString());
        // The placeholder can be gone by the time the dialog is accepted, and then the occupied
        // message is shown and nothing is sent.
        if (nodeInfo == null)
        {
            string message = TextModel.findByNameAndReplaceLbs(TID.TID_TEXT_BIG_MAP_CELL_OCCUPIED);
            Singleton<BothGUIManager>.Instance.showMessage(message, Color.red);
            return;
        }

        Point cell = nodeInfo.cell;
        Player mainPlayer = Singleton<DataPersistent>.Instance.getMainPlayer();
        string myPlayerID = mainPlayer.getPlayerInfo().getPlayerID();
        Point myCellMapID = mainPlayer.getPlayerInfo().getMapCell();

        //Cancel move base
        MoveController moveController = Singleton<BigMap>.Instance.getMoveController();
        // Moves that involve the player's own node are canceled before the base move is sent.
        moveController.cancelMovesThatInvolveNodes(myPlayerID, myPlayerID);

        //Every move base arry a donkey in backpack
        UnitProfiles donkey = new UnitProfiles();
        donkey.addUnits(TID.TID_DONKEY, 1, 1);

        // If no item is returned, selection and camera follow are skipped, but the placeholder is
        // still replaced by the flag and the cooldown still starts.
        MovableItem item = sendUnitsToDest(nodeInfo.ID, donkey, null, BigMapMoveInfo.Action.Destroy);
        if (item != null)
        {
            Singleton<TouchController>.Instance.getTouchOnBigMap().selectMoveNow(item);
            Camera.main.GetComponent<TouchCameraInertiaTest>().setFollow(item.transform);
        }

        removeMoveBaseNode();
        createNodeFlag(cell);
        // For example, with now at 1000 and a global value of 3600, the cooldown ends at 4600.
        coldDownCompleteTime = SingletonEntity<GlobalTimePlanner>.Instance.nowSecAsInt() + GlobalsModel.FindByName("BIG_MAP_MOVE_BASE_COLDDOWN_SEC").NumberValue;

    }

    private void onConfirmationCancel()
    {
    }


    //Factory base node
    private BigMapNodeInfo createNodeMoveBaseInfo(Point destCell)
    {
        return new BigMapNodeInfo
        {
            ID = (-1000).ToString(),
            model = BaseModel<BigMapNodeModel>.getByTID(TID.TID_BIG_MAP_NODE_MOVE_BASE),
            cell = destCell,
            playerName = "(" + destCell.x + " , " + destCell.y + ")"
        };
    }

    private BigMapNodeInfo createNodeInfo(string ID, TID TID, Point destCell)
    {
        BigMapNodeInfo nodeInfo = new BigMapNodeInfo();
        nodeInfo.ID = ID;
        nodeInfo.model = BaseModel<BigMapNodeModel>.getByTID(TID);
        nodeInfo.cell = destCell;
        // The model's Name is the default label and is replaced by the main player's name when the
        // model has UsePlayerName set.
        nodeInfo.playerName = nodeInfo.model.Name;
        if (nodeInfo.model.UsePlayerName)
        {
            nodeInfo.playerName = Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getPlayerName();
        }
        return nodeInfo;
    }



    protected override bool cancelMove()
    {
        bool result = base.cancelMove();
        if (result)
        {
            // The node at the move's destination is removed only after the base cancel reports
            // success.
            removeAnyFlagNode(moveInfo.dest);
        }
        return result;
    }

    public void moveIsBeingToCancel(int moveId)
    {
        // This acts only while the base is away and the ID matches the current move; then the
        // cooldown is cleared and the occupied message is shown.
        if (!isAtMyBase() && moveInfo.moveID == moveId)
        {
            coldDownCompleteTime = 0;
            string message = TextModel.findByNameAndReplaceLbs(TID.TID_TEXT_BIG_MAP_CELL_OCCUPIED);
            Singleton<BothGUIManager>.Instance.showMessage(message, Color.red);
        }
    }


    public bool isNodeMovingBase(BigMapNodeInfo nodeInfoOther)
    {
        string nodeID = nodeInfoOther.ID;
        // The list is walked from the end, and the method returns true on the first base move
        // involving the node.
        System.Collections.Generic.IList<MovableItem> movesInvolveNodeDst = Singleton<BigMap>.Instance.getMoveController().getMovesThatInvolve(nodeID, "-1");
        int idx = movesInvolveNodeDst.Count;
        while (idx-- > 0)
        {
            MovableItem move = movesInvolveNodeDst[idx];
            if (move.getMoveInfo().moveTID == TID.TID_BIG_MAP_MOVABLE_BASE)
            {
                return true;
            }
        }
        return false;
    }


    //To change animation
    public bool isAValidCellToMove()
    {
        return validCellToMove;
    }


}
