/*
 * Sends Msg_Revive, with the spell model as payload, to each entity the trigger reaches.
 */
using UnityEngine;
using GarnoVik;

public class ReviveSpell : Spell
{
	public ReviveSpell()
    {

    }

	protected override void onTriggerHandler(BattleMapGameEntity mapGameEntity)
	{
        MessageDispatcher.Instance.DispatchMsg(0, 0, mapGameEntity.getID(), MessageType.Msg_Revive, spellModel, true);
	}
}
