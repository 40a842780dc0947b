using System;
using GarnoVik.Manager;
using PelriTor.Framework.TriggerSys;

/// <summary>
/// GarnoVikTriggerSys class handles the garnovik trigger.
/// Triggers are added once when the game has been started.
/// Trigger can have zero or more TriggerConditions
/// And only one TriggerResponse.
/// </summary>
public class GarnoVikTriggerSys : TriggerSys
{
	/// <summary>
	/// Triggers are registered before the level and quest events are hooked up, so the unlock
	/// trigger already exists when the first level change arrives.
	/// </summary>
	public GarnoVikTriggerSys (Player p)
	{
		registerTriggers (p);

		handleOnPlayerWasLoaded (p, true);
	}

	private void registerTriggers (Player p)
	{
		int curLev = p.getPlayerInfo ().getPlayerLevel ();
		// The unlock level is read once here. A later change to the global does not move an
		// already registered trigger.
		int unlockLev = BaseModel<GlobalsModel>.FindByName ("DAILY_QUEST_UNLOCK_PLAYER_LEVEL", 1).NumberValue;

		//Check if daily quest is unlocked for this player
		if (curLev < unlockLev) {
			// if not then add trigger to unlock daily quest when the player level is equal to player level
			TriggerCondition tc = new TriggerCondition (unlockLev, TAction.unlock_daily_quest, String.Empty, -1, -1, curLev);
			Trigger t = new Trigger (Connector.AND, new DailyQuestUnlockedTR (), tc, true);

			addTrigger (t);
		}
	}

	private void handleOnPlayerWasLoaded (Player p, bool mainP)
	{
		//Record player level and quests statistics for main player only
		if (mainP) {
			p.getPlayerInfo ().OnPlayerLevelChanged += onPlayerLevelChanged;
			p.getChapterPerArea ().getQuestSys ().OnQuestStart += handleOnQuestStart;
		}
	}

	/// <summary>
	/// When a reach_level quest starts, the current level is reported at once, so a level the
	/// player already has counts without waiting for the next level-up.
	/// </summary>
	private void handleOnQuestStart (Quest quest)
	{
		if (quest.getQuestModel ().Action == TAction.reach_level.ToString ()) {
			int lev = DataPersistent.Instance.getMainPlayer ().getPlayerInfo ().getPlayerLevel ();
			this.trigger (TAction.reach_level_0002, String.Empty, -1, lev);
		}
	}

	/// <summary>
	/// Each level change also fires powerup_0001 and revive_0001 with a count of 1.
	/// </summary>
	private void onPlayerLevelChanged (int level)
	{
		this.trigger (TAction.reach_level_0002, String.Empty, -1, level);
		this.trigger (TAction.powerup_0001, String.Empty, -1, 1);
		this.trigger (TAction.revive_0001, String.Empty, -1, 1);
	}

	/// <summary>
	/// The handlers are removed from the current main player. If that is not the player passed to
	/// the constructor, the original subscriptions stay attached.
	/// </summary>
	public override void dispose ()
	{
		base.dispose ();

		Player p = DataPersistent.Instance.getMainPlayer ();

		p.getPlayerInfo ().OnPlayerLevelChanged -= onPlayerLevelChanged;
		p.getChapterPerArea ().getQuestSys ().OnQuestStart -= handleOnQuestStart;
	}
}
