using System;

namespace PelriTor.Framework.TriggerSys
{
	/// <summary>
	/// One goal of a Trigger: reach target with the events of an action. An event counts when its action
	/// shares a bit with the condition's (TAction masks), and, when the condition names them, its data
	/// (e.g. a world-map node or unit name) is the same and its level lies between actionDataLvl and
	/// actionDataLvlMax (-1: no bound). Level actions (reach_level, unlock_daily_quest,
	/// teleport_next_area) keep the highest value seen, since their value is a level; all other
	/// actions add their values up. For example target 5 with reach_level is met by level 5, target
	/// 500 with steal_gold by stealing 200 and then 300.
	/// </summary>
	public class TriggerCondition
	{
		private const int LEVEL_ACTIONS = (int)(TAction.reach_level | TAction.unlock_daily_quest | TAction.teleport_next_area);

		private readonly int target;
		private readonly int action;
		private readonly string actionData;
		private readonly int actionDataLvl;
		private readonly int actionDataLvlMax;
		private int current;

		public TriggerCondition(int target, TAction action, string actionData, int actionDataLvl, int actionDataLvlMax, int current)
		{
			this.target = target;
			this.action = (int)action;
			this.actionData = actionData ?? string.Empty;
			this.actionDataLvl = actionDataLvl;
			this.actionDataLvlMax = actionDataLvlMax;
			this.current = current;
		}

		/// <summary>The action given by its TAction name, or names joined by commas, or its number.</summary>
		public TriggerCondition(int target, string action, string actionData, int actionDataLvl, int actionDataLvlMax, int current)
			: this(target, (TAction)actionStr2Int(action), actionData, actionDataLvl, actionDataLvlMax, current)
		{
		}

		/// <summary>
		/// "reach_level" gives 2, "1073741824" gives teleport_next_area; a name that is no TAction gives
		/// none (0), which no event matches.
		/// </summary>
		public static int actionStr2Int(string action)
		{
			TAction a;
			if (string.IsNullOrEmpty(action) || !Enum.TryParse(action.Trim(), true, out a))
				return (int)TAction.none;
			return (int)a;
		}

		/// <summary>Counts the event if it is one of this condition's; returns whether it counted.</summary>
		public bool update(int eventAction, string eventData, int eventDataLvl, int value)
		{
			if ((action & eventAction) == 0)
				return false;
			if (actionData.Length > 0 && actionData != eventData)
				return false;
			if (actionDataLvl != -1 && eventDataLvl < actionDataLvl)
				return false;
			if (actionDataLvlMax != -1 && eventDataLvl > actionDataLvlMax)
				return false;

			if ((action & LEVEL_ACTIONS) != 0)
				current = Math.Max(current, value);
			else
				current += value;
			return true;
		}

		public bool isMet()
		{
			return current >= target;
		}

		public int getCurrent()
		{
			return current;
		}

		public int getTarget()
		{
			return target;
		}

		public void reset()
		{
			current = 0;
		}

		public override string ToString()
		{
			return (TAction)action + " " + actionData + " " + current + "/" + target;
		}
	}
}
