/*
 * Handles what happens when a movable item on the big map stops moving. The constructor marks the
 * move as ToBeDestroyed, hides the item and its path line, and releases camera follow and touch
 * selection if the item was selected. The owner then calls moveCanceled or moveArrivedDestination.
 * These act only in the village or in a big map scene where the main player's battle map scene is
 * cached, and they branch on moveTID. Army and support moves recreate units in the main player's
 * attack or support systems. Base moves update the player's map cell and the graph nodes at origin
 * and destination.
 */
using GarnoVik;
using GarnoVik.Game;
using UnityEngine;

public class MovableItemFinishBehaviour
{
    /// <summary>
    /// Seconds added to the current time to set completeTime when the move is marked ToBeDestroyed;
    /// as a byte it can only hold 0 to 255.
    /// </summary>
    public const byte MOVABLE_ITEM_PAST_DEAD_ZONE_SEC = 10;
    MovableItem movableItem;

    public MovableItemFinishBehaviour(MovableItem movableItem)
    {
        this.movableItem = movableItem;

        // Marking and hiding happen during construction, so the item is already inactive before
        // moveCanceled or moveArrivedDestination is called.
        toBeDestroyed();
    }
    
    void toBeDestroyed()
    {
        movableItem.moveInfo.moveState = BigMapMoveInfo.MoveState.ToBeDestroyed;
        // For example, if nowSec returns 5000, completeTime becomes 5010.
        movableItem.moveInfo.completeTime = SingletonEntity<GlobalTimePlanner>.Instance.nowSec() + MOVABLE_ITEM_PAST_DEAD_ZONE_SEC;

        movableItem.gameObject.SetActive(false);
        // The line is parented to the item's parent rather than to the item (see
        // MovableItemLine.init), so deactivating the item does not hide it and it must be switched
        // off separately.
        movableItem.getMovableItemLine().gameObject.SetActive(false);

        // Only a selected item touches the camera and the touch selection; unselected items are
        // just hidden.
        if (movableItem.isSelected())
        {
            TouchCameraInertiaTest cameraInertia = Camera.main.GetComponent<TouchCameraInertiaTest>() as TouchCameraInertiaTest;
            if (cameraInertia.isFollowing())
            {
                // Only the main player's base move jumps the camera to the end position before
                // follow stops, so the view lands on the new base cell; any other followed move
                // just stops where the camera is.
                if (movableItem.moveInfo.moveTID == TID.TID_BIG_MAP_MOVABLE_BASE && movableItem.moveInfo.isMainPlayer())
                {
                    cameraInertia.moveCameraToPosition(movableItem.getEndPos());
                }
                cameraInertia.stopFollow();
            }
            // Selection is removed by moveID, not by object reference.
            Singleton<TouchController>.Instance.getTouchOnBigMap().removeMoveSelection(movableItem.moveInfo.moveID);
        }
    }

    public void moveCanceled()
    {
        BigMapMoveInfo mInfo = movableItem.moveInfo;

        // In any other scene both handlers do nothing, so no units or nodes are updated there.
        if (Singleton<SceneManager>.Instance.isVillage() || (Singleton<SceneManager>.Instance.isBigMapScene() && Singleton<SceneManager>.Instance.isMainPlayerBattleMapSceneCached()))
        {
            switch (mInfo.moveTID)
            {
                // Army and support cancels share the attack path with canceled set to true, which
                // restores units even though the move never reached the owner's base.
                case TID.TID_BIG_MAP_MOVABLE_UNIT_ARMY:
                case TID.TID_BIG_MAP_MOVABLE_UNIT_SUPPORT:
                    BigMapUnitMoveInfo attackMoveInfo = (BigMapUnitMoveInfo)mInfo;
                    updateUnitsForAttackFrom(attackMoveInfo, true); 
                break;

                case TID.TID_BIG_MAP_MOVABLE_BASE:
                    doCancel();
                break;

                // A canceled resource move needs no follow-up here.
                case TID.TID_BIG_MAP_MOVABLE_RESOURCE:
                break;
            }
        }
    }

    public void moveArrivedDestination()
    {
        BigMapMoveInfo mInfo = movableItem.moveInfo;

        if (Singleton<SceneManager>.Instance.isVillage() || (Singleton<SceneManager>.Instance.isBigMapScene() && Singleton<SceneManager>.Instance.isMainPlayerBattleMapSceneCached()))
        {
            switch (mInfo.moveTID)
            {
                case TID.TID_BIG_MAP_MOVABLE_UNIT_ARMY:
                    BigMapUnitMoveInfo attackMoveInfo = (BigMapUnitMoveInfo)mInfo;
                    updateUnitsForAttackFrom(attackMoveInfo);
                    break;


                case TID.TID_BIG_MAP_MOVABLE_UNIT_SUPPORT:
                    BigMapUnitMoveInfo supportMoveInfo = (BigMapUnitMoveInfo)mInfo;
                    updateUnitsForSupportFrom(supportMoveInfo);
                    break;

                case TID.TID_BIG_MAP_MOVABLE_BASE:
                    // The cast assumes base moves carry a BigMapUnitMoveInfo; any other subtype
                    // would throw InvalidCastException.
                    BigMapUnitMoveInfo destroyNodeMoveInfo = (BigMapUnitMoveInfo)mInfo;
                    updateMoveBaseFrom(destroyNodeMoveInfo);
                    break;

                case TID.TID_BIG_MAP_MOVABLE_RESOURCE:
                    // Arrival has no state change for resources, only an effect, and only for the
                    // main player.
                    if (mInfo.isMainPlayer())
                    {
                        Singleton<BattleMap>.Instance.addEffectAndPlay("Caravan Arrived");
                    }
                break;
            }
        }
    }

    private void doCancel()
    {
        BigMapMoveInfo mInfo = movableItem.moveInfo;

        // The destination is converted from big map grid space to sector grid space, then to a
        // sector index, so that the loaded check works on whole sectors.
        Point cellSector = GridExtensions.gridSpaceToGridSpace(mInfo.dest, Constants.BIG_MAP_GRID_SPACE, Constants.BIG_MAP_SECTOR_GRID_SPACE);
        int indx = GridExtensions.cellToIndx(cellSector, Constants.BIG_MAP_SECTOR_GRID_SPACE);
        bool rep = Singleton<BigMap>.Instance.getBigMapRefresh().areTheseCellsLoaded(new int[] { indx });
        // When the sector is not loaded there is no node to remove, and nothing happens.
        if (rep)
        {
            BigMapNodeInfo nodeInfo = Singleton<BigMap>.Instance.getGraph().getNodeInfo(mInfo.dest);
            if (nodeInfo != null)
            {
                // Removes whatever node sits at the destination cell, with no check of its TID.
                Singleton<BigMap>.Instance.getGraph().removeRepresentationOrDestroyNode(nodeInfo.ID);
            }
        }
    }

    //Army move or no back
    private void updateUnitsForAttackFrom(BigMapUnitMoveInfo attackMoveInfo, bool canceled = false)
    {
        // Other players' moves never add units to the main player's systems.
        if (attackMoveInfo.isMainPlayer())
        {
            // Units come back either when the move reaches the owner's base or when it was
            // canceled; on any other arrival this does nothing.
            if (attackMoveInfo.arrivedAtOwnerBase() || canceled)
            {

                AttackSys attackSys = Singleton<DataPersistent>.Instance.getMainPlayer().getAttackSys();

                IIterator it = attackMoveInfo.army.getIterator();
                ResearchInfo research = Singleton<DataPersistent>.Instance.getMainPlayer().getReserachInfo();
                while (it.hasNext())
                {
                    UnitProfiles.UnitP unit = (UnitProfiles.UnitP)it.next();
                    // Survivors are the sent count minus the dead of the same tid and level; for
                    // example, 10 sent with 3 dead gives 7 new units, and a count of zero or less
                    // creates none.
                    int count = unit.count;
                    if (attackMoveInfo.armyDead != null)
                    {
                        // The dead lookup must use the level the army was sent with, which is why
                        // it runs before the level is overwritten on the next step.
                        UnitProfiles.UnitP deadUnit = attackMoveInfo.armyDead.getUnitPrototype(unit.tid, unit.level);
                        if (deadUnit != null)
                        {
                            count -= deadUnit.count;
                        }
                    }
                    // Survivors return at the player's current research level; this also changes
                    // the unit entry inside the move's army.
                    unit.level = research.getLevel(unit.tid);
                    while (count-- > 0)
                    {
                        // Each surviving unit is recreated one by one with a fresh ID from
                        // AdminID.getNextValidID.
                        attackSys.instantiateUnit(AdminID.getNextValidID(), unit.tid, unit.level, -1);
                    }
                }
                if (attackMoveInfo.armyDead != null)
                {
                    // Cleared only after every unit type has been processed, because the loop
                    // reads it once per type.
                    attackMoveInfo.armyDead.clear();
                }

                if (attackMoveInfo.supportArmy == null)
                {
                    // Without a support army the unit restore ends here.
                    return;
                }

                // The support army returns whole to the support system unless it is flagged dead;
                // it is never partly subtracted.
                if (!attackMoveInfo.supportArmyDead)
                {
                    SupportSys supportSys = Singleton<DataPersistent>.Instance.getMainPlayer().getSupportSys();
                    supportSys.instantiateUnit(attackMoveInfo.supportArmy);
                }
            }
        }
    }

    //Support to return to the original base
    private void updateUnitsForSupportFrom(BigMapUnitMoveInfo supportMoveInfo)
    {
        // A main player's own support move either comes home or stays at its target.
        if (supportMoveInfo.isMainPlayer())
        {
            //Attack or Buffer
            if (supportMoveInfo.arrivedAtOwnerBase())
            {
                // Returning support units go into the attack system at their stored level, one
                // instance per count, without the research level update used for attacks.
                AttackSys attackSys = Singleton<DataPersistent>.Instance.getMainPlayer().getAttackSys();
                IIterator it = supportMoveInfo.supportArmy.getIterator();
                while (it.hasNext())
                {
                    UnitProfiles.UnitP unit = (UnitProfiles.UnitP)it.next();
                    int count = unit.count;
                    while (count-- > 0)
                    {
                        attackSys.instantiateUnit(AdminID.getNextValidID(), unit.tid, unit.level, -1);
                    }
                }
            }
            else  //Denfended
            {
                AttackSys attackSys = Singleton<DataPersistent>.Instance.getMainPlayer().getAttackSys();
                // When the support did not come home, only the attack system's population is
                // recalculated.
                attackSys.updatePoblation();
            }
        }
        //Defender at destin
        else if (supportMoveInfo.nodeDestinationID.Equals(Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getPlayerID()))
        {
            //Put in support
            SupportSys supportSys = Singleton<DataPersistent>.Instance.getMainPlayer().getSupportSys();
            // Added as a whole army, as in the attack path.
            supportSys.instantiateUnit(supportMoveInfo.supportArmy);
        }
    }


    //Move nodeDestroy
    private void updateMoveBaseFrom(BigMapUnitMoveInfo moveInfo)
    {
        // Both origin and destination sectors are checked up front, because which nodes can be
        // touched depends on which of them is loaded.
        Point cellDest = GridExtensions.gridSpaceToGridSpace(moveInfo.dest, Constants.BIG_MAP_GRID_SPACE, Constants.BIG_MAP_SECTOR_GRID_SPACE);
        int cellDestIndx = GridExtensions.cellToIndx(cellDest, Constants.BIG_MAP_SECTOR_GRID_SPACE);
        bool repr = Singleton<BigMap>.Instance.getBigMapRefresh().areTheseCellsLoaded(new int[] { cellDestIndx });

        Point cellOrigin = GridExtensions.gridSpaceToGridSpace(moveInfo.origin, Constants.BIG_MAP_GRID_SPACE, Constants.BIG_MAP_SECTOR_GRID_SPACE);
        int cellOriginIndx = GridExtensions.cellToIndx(cellOrigin, Constants.BIG_MAP_SECTOR_GRID_SPACE);
        bool reprOrigin = Singleton<BigMap>.Instance.getBigMapRefresh().areTheseCellsLoaded(new int[] { cellOriginIndx });

        bool mainPlayer = moveInfo.isMainPlayer();
        if (mainPlayer)
        {
            // The player's map cell moves to the destination whether or not either sector is
            // loaded.
            Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().setMapCell(moveInfo.dest);
        }

        if (repr)
        {
            BigMapNodeInfo nodeDest = Singleton<BigMap>.Instance.getGraph().getNodeInfo(moveInfo.dest);
            // Only a node of flag TID is removed at the destination; any other node there is left
            // for updateNodeByCell below.
            if (nodeDest != null && nodeDest.model.TID == TID.TID_BIG_MAP_NODE_FLAG)//To player out of the map-zone
            {
                Singleton<BigMap>.Instance.getGraph().removeRepresentationOrDestroyNode(nodeDest.ID);
            }

            BigMapNodeInfo newNodeInfo = null;
            if (reprOrigin)
            {
                //Once cell origin is represented then old cell origin must be free
                newNodeInfo = Singleton<BigMap>.Instance.getGraph().getNodeInfo(moveInfo.origin);
                // A node found at the origin cell is removed and its info is reused for the new
                // base.
                if (newNodeInfo != null)
                {
                    Singleton<BigMap>.Instance.getGraph().removeRepresentationOrDestroyNode(newNodeInfo.ID);
                }
                else
                {
                    // With no node at the origin cell, the node is looked up by the player's ID
                    // instead.
                    newNodeInfo = Singleton<BigMap>.Instance.getGraph().getNodeInfo(moveInfo.playerID);
                }
            }
            else if (mainPlayer)
            {
                //Destroy and create a new Player bigMap node to avoid to-creat bigTexture
                Player.PlayerInfo playerInfo = Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo();
                // The origin is not loaded but the mover is the main player, so the node info is
                // rebuilt from the player's data; online is set to now plus 120.
                newNodeInfo = new BigMapNodeInfo();
                newNodeInfo.ID = moveInfo.playerID;
                newNodeInfo.playerName = moveInfo.name;
                newNodeInfo.model = BaseModel<BigMapNodeModel>.getByTID(playerInfo.getType(), playerInfo.getPlayerLevel());
                newNodeInfo.crowns = playerInfo.getCrowns();
                newNodeInfo.online = SingletonEntity<GlobalTimePlanner>.Instance.nowSec() + 120;
                newNodeInfo.shieldCompleteTime = playerInfo.getShieldCT();
            }
            else
            {
                // Another player's base whose origin is not loaded gets no node at the
                // destination.
                return;
            }
            newNodeInfo.cell = moveInfo.dest;
            // The node already at the destination cell is updated if updateNodeByCell reports
            // success; otherwise a new node is created and added.
            bool updated = Singleton<BigMap>.Instance.getGraph().updateNodeByCell(moveInfo.dest, newNodeInfo);
            if (!updated)
            {
                Singleton<BigMap>.Instance.createAndAddBigMapNode(newNodeInfo);
            }

        }
        else
        {
            // With the destination not loaded, the old base is only removed by player ID when its
            // origin sector is loaded.
            if (reprOrigin)
            {
                BigMapNodeInfo oldNodeInfo = Singleton<BigMap>.Instance.getGraph().getNodeInfo(moveInfo.playerID);
                Singleton<BigMap>.Instance.getGraph().removeRepresentationOrDestroyNode(moveInfo.playerID);
            }
        }
    }

}
