using PelriTor.Framework.TriggerSys;

/// <summary>
/// The implicit events (fired by the game's own rules rather than by a player's action, each with the
/// TAction value its triggers listen to) and the ways to fire TAction and EImplicitEvent values on a
/// TriggerSys, e.g. sys.trigger(TAction.reach_level_0002, "", -1, 4) for a level 4 reached.
/// </summary>
public static class TriggerContants
{
	public enum EImplicitEvent
	{
		PlayerLevelUp = (int)TAction.reach_level_0002,
	}

	public static void trigger(this TriggerSys sys, TAction action, string actionData, int actionDataLvl, int value)
	{
		sys.trigger((int)action, actionData, actionDataLvl, value);
	}

	public static void trigger(this TriggerSys sys, EImplicitEvent implicitEvent, string actionData, int actionDataLvl, int value)
	{
		sys.trigger((int)implicitEvent, actionData, actionDataLvl, value);
	}

	/// <summary>One occurrence of the action, with no data.</summary>
	public static void trigger(this TriggerSys sys, TAction action)
	{
		sys.trigger((int)action, string.Empty, -1, 1);
	}
}
