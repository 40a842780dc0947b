/*
 * Turns server socket notifications about the big map into changes on the client's move
 * controller, node graph and sector refresh state. Most move handlers read the move ID from the
 * "i" field, find the move's index in the move controller and act only when that index is not -1.
 * CreateMove and AllMoves parse a full move and either update it in place or add a new movable
 * item. AllMoves also fills the main player's scout, attack, support and base-move systems, and
 * raises OnMovesStartLoading before the batch and OnMovesLoaded after it. Node updates go into the
 * graph only for sectors that are already loaded; the rest are passed to the refresh queue.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using SimpleJSON;
using SocketIO;
using GarnoVik.GridCode;

namespace GarnoVik.Game
{
    public class GameUpdate
    {   
        /// <summary>
        /// Signature shared by both events, which only AllMoves raises: one before it parses a
        /// batch of moves and one after the last entry is handled.
        /// </summary>
        public delegate void MovesLoaded();
        public event MovesLoaded OnMovesStartLoading;
        public event MovesLoaded OnMovesLoaded;
        public GameUpdate()
        {
        }

        /// <summary>
        /// The lookup matches on move type, origin, destination, player and completion time rather
        /// than move ID, so a move the client already holds is replaced at its index instead of
        /// being added twice; only a -1 result creates a new item, keyed by the parsed moveID.
        /// </summary>
        public void CreateMove(SocketIOEvent e)
        {
            JSONNode node = e.dataNode;
            BigMapMoveInfo move = GameStateVP400.getBigMapMoveInfoFromJSON(node,
                                                                          Singleton<BigMap>.Instance.getMoveController());
            int indx = Singleton<BigMap>.Instance.getMoveController().indxOfMoveInfo(move.moveTID, move.origin,
                                    move.dest, move.playerID, move.completeTime);
            if (indx != -1)
            {
                Singleton<BigMap>.Instance.getMoveController().updateMoveAt(indx, move);
                return;
            }
            
            Singleton<BigMap>.Instance.getMoveController().createAndAddMovableItem(move, move.moveID);
        }

        /// <summary>
        /// A recall for a move ID the controller does not hold is ignored; otherwise the whole move
        /// at that index is replaced by the info parsed from the same payload.
        /// </summary>
        public void RecallMove(SocketIOEvent e)
        {
            JSONNode node = e.dataNode;
            int moveID = node["i"].AsInt;
            int indx = Singleton<BigMap>.Instance.getMoveController().indxOfMoveInfo(moveID);

            if (indx != -1)
            {
                BigMapMoveInfo info = GameStateVP400.getBigMapMoveInfoFromJSON(node,
                                                                           Singleton<BigMap>.Instance.getMoveController());
                Singleton<BigMap>.Instance.getMoveController().updateMoveAt(indx, info);
            }
        }

        /// <summary>
        /// For a known move, the main player's base-move system is notified first, and then the
        /// controller cancels the move at its index; unknown IDs do nothing.
        /// </summary>
        public void CancelMove(SocketIOEvent e)
        {
            JSONNode node = e.dataNode;
            int moveID = node["i"].AsInt; // move ID

            int indx = Singleton<BigMap>.Instance.getMoveController().indxOfMoveInfo(moveID);

            if (indx != -1)
            {
                Singleton<DataPersistent>.Instance.getMainPlayer().getBigMapMoveBaseSys().moveIsBeingToCancel(moveID);
                Singleton<BigMap>.Instance.getMoveController().cancelMoveAt(indx);
            }
        }

        /// <summary>
        /// The index serves only as an existence check; finishNowMove itself is called with the
        /// move ID.
        /// </summary>
        public void FinishNowMove(SocketIOEvent e)
        {
            JSONNode node = e.dataNode;
            int moveID = node["i"].AsInt; // move ID
            int indx = Singleton<BigMap>.Instance.getMoveController().indxOfMoveInfo(moveID);

            if (indx != -1)
            {
                Singleton<BigMap>.Instance.getMoveController().finishNowMove(moveID);
            }
        }

        /// <summary>
        /// Boosting follows the same pattern as a recall: the move at the found index is
        /// overwritten with the newly parsed info, so its new timing comes from the server payload.
        /// </summary>
        public void BoostMove(SocketIOEvent e)
        {
            JSONNode node = e.dataNode;
            int moveID = node["i"].AsInt;
            int indx = Singleton<BigMap>.Instance.getMoveController().indxOfMoveInfo(moveID);

            if (indx != -1)
            {
                BigMapMoveInfo move = GameStateVP400.getBigMapMoveInfoFromJSON(node,
                                      Singleton<BigMap>.Instance.getMoveController());

                Singleton<BigMap>.Instance.getMoveController().updateMoveAt(indx, move);
            }
        }

        /// <summary>
        /// Loads the full move list from the "m" array. Every entry is handled on its own, and
        /// either event fires only when it has subscribers.
        /// </summary>
        public void AllMoves(SocketIOEvent e)
        {
            if ( OnMovesStartLoading != null )
            {
                OnMovesStartLoading();
            }

            JSONNode moves = e.dataNode["m"];


            JSONArray m = moves.AsArray;

            for (int i = 0; i < m.Count; i++)
            {
                // Each entry has its own try/catch, so a bad entry or a failed cast is logged and
                // skipped, the loop continues and OnMovesLoaded still fires.
                try{
                    JSONNode node = m[i];
                    BigMapMoveInfo move = GameStateVP400.getBigMapMoveInfoFromJSON(node,
                                          Singleton<BigMap>.Instance.getMoveController());

                    // Only moves whose playerID equals the main player's ID are also attached to
                    // that player's systems.
                    bool isMainPlayer = move.playerID == Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getPlayerID();
                    int indx = Singleton<BigMap>.Instance.getMoveController().indxOfMoveInfo(move.moveID);

                    if (isMainPlayer){
                        switch (move.moveTID){
                            case TID.TID_BIG_MAP_MOVABLE_UNIT_SCOUT:
                                UnitsSys scoutSys = Singleton<DataPersistent>.Instance.getMainPlayer().getScoutSys() ;
                                // An existing scout move info is kept; the parsed move is assigned
                                // only when the system has none yet.
                                if ( scoutSys.getMoveInfo() == null )
                                {
                                    scoutSys.setBigMapMoveInfo((BigMapUnitMoveInfo)move);
                                }
                            break;
                            case TID.TID_BIG_MAP_MOVABLE_UNIT_ARMY:
                                AttackSys attackSys = Singleton<DataPersistent>.Instance.getMainPlayer().getAttackSys();

                                // True when the attack system already holds a move info, in which
                                // case it is not overwritten. Whether or not it was set, the units
                                // sent to attack are identified whenever the army is not at the
                                // player's base.
                                bool needsUpdateUnitMove = !(attackSys.getMoveInfo() == null);
                                if ( !needsUpdateUnitMove )
                                {
                                    attackSys.setBigMapMoveInfo((BigMapUnitMoveInfo)move);
                                }
                                if (!attackSys.isAtMyBase())
                                {
                                    attackSys.identifyWhichUnitsAreSentToAttack();
                                }

                            break;
                            case TID.TID_BIG_MAP_MOVABLE_UNIT_SUPPORT:
                                SupportSys supportSys = Singleton<DataPersistent>.Instance.getMainPlayer().getSupportSys();
                                bool needsUpdateUnitMov = !(supportSys.getMoveInfo() == null);
                                if ( !needsUpdateUnitMov )
                                {
                                    supportSys.setBigMapMoveInfo((BigMapUnitMoveInfo)move);
                                }
                                if (!supportSys.isAtMyBase())
                                {
                                    // Support moves also use the attack system, here to identify
                                    // which units are sent to support.
                                    AttackSys atSys = Singleton<DataPersistent>.Instance.getMainPlayer().getAttackSys();
                                    atSys.identifyWhichUnitsAreSentToSupport();
                                }

                            break;
                            case TID.TID_BIG_MAP_MOVABLE_BASE:
                                MoveBaseSys moveBaseSys = Singleton<DataPersistent>.Instance.getMainPlayer().getBigMapMoveBaseSys();

                                bool needsUpdateBaseMove = !(moveBaseSys.getMoveInfo() == null);
                                if ( !needsUpdateBaseMove )
                                {
                                    moveBaseSys.setBigMapMoveInfo((BigMapUnitMoveInfo)move);
                                }
                            break;
                        }
                    }

                    // Whether or not it belongs to the main player, every parsed move also reaches
                    // the controller, updated in place when its moveID is found and created
                    // otherwise.
                    if (indx != -1)
                    {
                        Singleton<BigMap>.Instance.getMoveController().updateMoveAt(indx, move);
                    }
                    else
                    {
                        Singleton<BigMap>.Instance.getMoveController().createAndAddMovableItem(move, move.moveID);
                    }
                }catch(Exception ex){
                    Debug.LogError("Error In moves. Check WHY " + ex);
                }
            }

            if ( OnMovesLoaded != null )
            {
                OnMovesLoaded();
            }
        }

        /// <summary>
        /// The node's cell is converted from big-map grid space to sector grid space and then to a
        /// sector index, which decides whether the update can be applied now.
        /// </summary>
        public void NodeUpdate(SocketIOEvent e)
        {
            JSONNode node = e.dataNode["n"];
            BigMapNodeInfo nodeInfo = new BigMapNodeInfo();
            GameStateVP400.setBigMapNodeInfoFromJSON(nodeInfo, node);

            Point cellSectorGrid = nodeInfo.cell.gridSpaceToGridSpace(Constants.BIG_MAP_GRID_SPACE,
                                                                      Constants.BIG_MAP_SECTOR_GRID_SPACE);
            int indxSector = cellSectorGrid.cellToIndx(Constants.BIG_MAP_SECTOR_GRID_SPACE);

            BigMapRefresh bmrs = Singleton<BigMap>.Instance.getBigMapRefresh();

            // When the sector is loaded, the graph node is updated in place, and a new node is
            // created if no node matched. When it is not loaded, the update goes to
            // tryToEnqueNodeUpdate under that sector index.
            bool areLoaded = bmrs.areTheseCellsLoaded(new[] {indxSector});
            if ( areLoaded )
            {
                //try to update tile by cell
                bool isUpdated = Singleton<BigMap>.Instance.getGraph().updateNodeByCell(nodeInfo.cell, nodeInfo);

                //if it was not updated, create node
                //this will be the case when is update after the loading of a sector, if the node
                //is in the border sector and is part of the neighbour visible sector, thus returning false
                //from the containsKey( indxSector ) query
                if ( !isUpdated )
                {
                    // if the cell is in the border surrounded by gray, we need to create node
                    Singleton<BigMap>.Instance.createAndAddBigMapNode(nodeInfo);
                }
            }
            else
            {
                bmrs.tryToEnqueNodeUpdate(indxSector, nodeInfo);
            }


        }

        /// <summary>
        /// Finds the node by the "x" and "y" cell in the payload; a cell with no node info is
        /// ignored, and otherwise the node is removed or destroyed by its ID.
        /// </summary>
        public void NodeRemoved(SocketIOEvent e)
        {
            JSONNode node = e.dataNode["n"];
            Point p = new Point(node["x"].AsInt, node["y"].AsInt);
            BigMapNodeInfo nodeInfo = Singleton<BigMap>.Instance.getGraph().getNodeInfo(p);
            if (nodeInfo != null)
            {
                bool removed = Singleton<BigMap>.Instance.getGraph().removeRepresentationOrDestroyNode(nodeInfo.ID, true);
            }
        }

        /// <summary>
        /// Passes the raw payload to the refresh object, which finishes the pending cell-state
        /// request.
        /// </summary>
        public void GetBigMapCellState(SocketIOEvent e)
        {
            Singleton<BigMap>.Instance.getBigMapRefresh().reqDone(e.dataNode);
        }

        /// <summary>
        /// Logs an error on every call but still runs. It loads caravans from "c" only when the "i"
        /// player ID equals the main player's ID and the main player's battle map scene is cached;
        /// otherwise it returns early.
        /// </summary>
        public void CaravanCreated(SocketIOEvent e)
        {
            //deprecated as we use the static samples
            Debug.LogError("CaravanCreated socket notification is deprecated.");

            JSONNode node = e.dataNode;
            string playerID = node["i"].Value;

            //if is not the played which made the req. just return
            if (!playerID.Equals(Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getPlayerID()))
            {
                return;
            }

            bool isMapCached = Singleton<SceneManager>.Instance.isMainPlayerBattleMapSceneCached();

            if ( !isMapCached )
            {
                return;
            }

            JSONArray caravans = node["c"].AsArray;
            GameStateVP400.loadCaravans(caravans);
        }
 
        /// <summary>
        /// The type in "t" is cast to TID; types other than the two handled here are ignored.
        /// </summary>
        public void Notification(SocketIOEvent e)
        {
            JSONNode node = e.dataNode;
            TID notifType = (TID)node["t"].AsInt;
            switch( notifType )
            {
                case TID.TID_NOTIFICATION_SERVER_SHUTTING_DOWN:
                    int timestamp = node["ct"].AsInt;
                    float secs = SingletonEntity<GlobalTimePlanner>.Instance.remainingTimeSec(timestamp);
                    if ( secs > 0 )
                    {
                        // Remaining seconds are rounded up to whole minutes, so 61 s shows 2 and
                        // 60 s shows 1. A timestamp at or past now shows no message, because secs
                        // must be above zero.
                        int mins = Mathf.CeilToInt(secs / 60);
                        KeyValuePair<string, string> count = new KeyValuePair<string, string>("<count>", mins.ToString());
                        string txt = TextModel.findByNameAndReplaceLbs(TID.TID_NOTIFICATION_SERVER_SHUTTING_DOWN_TEXT, count);
                        Singleton<BothGUIManager>.Instance.showMessage(txt, Color.white);
                    }
                break;
                // The shutdown notice disconnects the client straight away, with no message.
                case TID.TID_NOTIFICATION_SERVER_SHUT_DOWN:
                    Client.disconnect();
                break;
            }              
        }

        private void disconnect()
        {
            Client.disconnect();
        }

    }
}
