using System.Collections.Generic;

namespace PelriTor.Framework.TriggerSys
{
	/// <summary>
	/// Conditions and one response. The conditions are joined by the connector: AND fires when all
	/// are met, OR when any is, XOR when exactly one is. A single-shot trigger reports to its response
	/// only that once; a repeating trigger also reports every event that counts for it, so its
	/// response can follow the progress (a repeating trigger with an unreachable target only
	/// listens). trigger returns true when the conditions are met: TriggerSys then drops a
	/// single-shot trigger and resets a repeating one.
	/// </summary>
	public class Trigger
	{
		private static int s_lastId;

		public readonly int id;
		private readonly Connector connector;
		private readonly TriggerResponse response;
		private readonly List<TriggerCondition> conditions = new List<TriggerCondition>(1);
		private readonly bool singleShoot;

		public Trigger(Connector connector, TriggerResponse response, TriggerCondition condition, bool singleShoot)
		{
			id = ++s_lastId;
			this.connector = connector;
			this.response = response;
			this.singleShoot = singleShoot;
			if (condition != null)
				conditions.Add(condition);
		}

		public int getId()
		{
			return id;
		}

		public bool isSingleShoot()
		{
			return singleShoot;
		}

		public bool trigger(int action, string actionData, int actionDataLvl, int value)
		{
			bool counted = false;
			for (int i = 0; i < conditions.Count; i++)
				counted |= conditions[i].update(action, actionData, actionDataLvl, value);
			if (!counted)
				return false;

			bool met = isMet();
			if (met || !singleShoot)
				response.fire();
			return met;
		}

		private bool isMet()
		{
			int metCount = 0;
			for (int i = 0; i < conditions.Count; i++)
				if (conditions[i].isMet())
					metCount++;

			switch (connector)
			{
				case Connector.OR: return metCount > 0;
				case Connector.XOR: return metCount == 1;
				default: return metCount == conditions.Count;
			}
		}

		public void reset()
		{
			for (int i = 0; i < conditions.Count; i++)
				conditions[i].reset();
		}

		public override string ToString()
		{
			return "Trigger " + id + " " + connector + " [" + string.Join(", ", conditions) + "]" + (singleShoot ? " once" : "");
		}
	}
}
