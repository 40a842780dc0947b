/*
 * Holds the active triggers and passes each event to them. The trigger method hands an action, its
 * data, level and value to every trigger. Single-shot triggers that fire are removed, and the
 * others are reset so they can fire again. Triggers are added as objects and removed by id.
 */
using System.Collections.Generic;
using System.Text;

namespace PelriTor.Framework.TriggerSys
{
    public class TriggerSys
    {
        public IList<Trigger> triggers;

        public TriggerSys()
        {
            triggers = new List<Trigger>(4);
        }

        public void addTrigger(Trigger tr)
        {
            if(tr != null)
            {
                triggers.Add(tr);
            }
        }

        /// <summary>
        /// Removes only the last trigger with this id, searching from the end, and ignores an
        /// unknown id.
        /// </summary>
        public void removeTrigger(int id)
        {
            for(int i = triggers.Count - 1; i >= 0; --i)
            {
                if (triggers[i].getId() == id)
                {
                    triggers.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Matches by id rather than by reference, and returns whether a trigger was removed.
        /// </summary>
        public bool removeTrigger(Trigger t)
        {
            for (int i = triggers.Count - 1; i >= 0; --i)
            {
                if (triggers[i].getId() == t.getId())
                {
                    triggers.RemoveAt(i);
                    return true;
                }
            }

            return false;
        }

        public void trigger(string condition, string actionData, int actionDataLvl, int value)
        {
            // Converts the condition name to its numeric action before dispatching.
            int tc = TriggerCondition.actionStr2Int(condition);
            trigger(tc, actionData, actionDataLvl, value);
        }

        public void trigger(int action, string actionData, int actionDataLvl = -1, int value = 1)
        {
            // Iterates from the end so that RemoveAt does not shift triggers still to be visited.
            int i = triggers.Count;
            while (i-- > 0)
            {
                Trigger trigger = triggers[i];
                if (trigger.trigger(action, actionData, actionDataLvl, value))
                {
                    if (trigger.isSingleShoot())
                    {
                        triggers.RemoveAt(i);
                    }
                    else
                    {
                        // A repeating trigger is reset after each firing so it can match again.
                        trigger.reset();
                    }
                }
            }
        }

        public void printCurrentTriggers()
        {
            //Only for debug
            StringBuilder stringBuilder = new StringBuilder();
            int i = triggers.Count;
            while (i-- > 0)
            {
                Trigger trigger = triggers[i];
                string strTrigger = trigger.ToString();
                stringBuilder.AppendLine(strTrigger);
            }
        }

        public virtual void dispose()
        {
            // Drops every trigger without notifying them.
            triggers.Clear();
        }
    }
}
