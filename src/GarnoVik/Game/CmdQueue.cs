/*
 * Decides which outgoing commands carry an object ID as their first argument that must be checked,
 * and checks that ID. Both methods are static and keep no state, so a caller first asks
 * requieresValidateId for the command type and, when it answers true, calls isIdValid on the
 * concrete SendCmd.
 */
using UnityEngine;


using C5;

using SimpleJSON;
using SocketIO;

namespace GarnoVik.Game
{
    public class CmdQueue
    {

        public CmdQueue()
        {
            
        }

        #region check validity of commands
        /// <summary>
        /// Returns true for the grouped construction, production, finish-now, item, trap and repair
        /// commands; any CMD not listed falls to the default branch and needs no ID check.
        /// </summary>
        public static bool requieresValidateId(CMD cmd)
        {
            switch (cmd)
            {
                //sendCmd for main player
                case CMD.UpgradeBuilding:
                case CMD.CancelConstruction:
                case CMD.CollectResources:
                case CMD.ClearObstacle:
                case CMD.TrainUnit:
                case CMD.CancelUnitProduction:
                case CMD.Research:
                case CMD.BoostBuilding:
                case CMD.CollectCaravan:
                case CMD.TrainMana:
                case CMD.CancelManaProduction:

                case CMD.FinishNowTrainUnit:
                case CMD.FinishNowTrainMana:
                case CMD.FinishNowClearing:
                case CMD.FinishNowBuilding:
                case CMD.FinishNowResearch:

                case CMD.OpenItem:
                case CMD.UseItem:

                case CMD.ChangeDefenseArmyTid:

                case CMD.CancelClearing:

                case CMD.UpgradeTrap:
                case CMD.FinishNowTrap:
                case CMD.CancelTrap:

                case CMD.RepairTownHall:
                case CMD.CancelRepair:
                case CMD.FinishNowRepair:

                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The ID counts as valid only if the first argument parses as an integer above zero: "12"
        /// passes, while "-3", "0" and "abc" fail, because a failed TryParse leaves id at 0.
        /// </summary>
        public static bool isIdValid(SendCmd sndCmd)
        {
            int id = 0;
            int.TryParse(sndCmd.getArgsArr()[0], out id);
            return (id > 0);
        }
        #endregion

    }
}
