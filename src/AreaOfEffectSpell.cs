using GarnoVik;

/// <summary>
/// A spell that hits every entity its trigger reaches, each time the trigger fires on it, with the
/// spell's UnitDamage: damage when positive (earthquake), healing when negative (heal).
/// </summary>
public class AreaOfEffectSpell : Spell
{
    protected override void onTriggerHandler(BattleMapGameEntity mapGameEntity)
    {
        if (spellModel.UnitDamage < 0)
            MessageDispatcher.Instance.DispatchMsg(0, 0, mapGameEntity.getID(), MessageType.Msg_AddHitpoints, -spellModel.UnitDamage, true);
        else
            MessageDispatcher.Instance.DispatchMsg(0, 0, mapGameEntity.getID(), MessageType.Msg_TakeHitPoints, spellModel.UnitDamage, true);
    }
}
