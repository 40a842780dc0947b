/*
 * Four TriggerResponse subclasses whose fire() each fetch the main player from DataPersistent and
 * run one action: completing the area or daily quest, activating the teleport, or creating and
 * accepting the default daily quest.
 */
using GarnoVik.Manager;
using PelriTor.Framework.TriggerSys;

public class AreaChapterQuestTR : TriggerResponse
{
	public override void fire ()
	{
		DataPersistent.Instance.getMainPlayer ().getChapterPerArea ().getQuestSys ().completeQuest ();
	}
}

public class DailyQuestCompleteTR : TriggerResponse
{
	public override void fire ()
	{	
		DataPersistent.Instance.getMainPlayer ().getDailyQuestSys ().completeQuest ();
	}
}

public class TeleportToNextAreaTR : TriggerResponse
{
	public override void fire ()
	{
		DataPersistent.Instance.getMainPlayer ().getTeleport ().setActive (true);
	}
}

public class DailyQuestUnlockedTR : TriggerResponse
{
	public override void fire ()
	{
		DataPersistent.Instance.getMainPlayer ().getDailyQuestSys ().createAndAcceptDefaultQuest ();
	}
}
