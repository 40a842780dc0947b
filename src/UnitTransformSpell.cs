/*
 * Casts a transform area. Besides the base setup, init builds an AOEMaxCount over a circle of the
 * model's Radius around the center cell; it dispatches Msg_TransformTo with the spell model and is
 * capped by MaxUnits.
 */
using UnityEngine;

using System.Collections;
using GarnoVik;

using UnitArrayList = C5.ArrayList<Unit>;

public class UnitTransformSpell : Spell
{
    public UnitTransformSpell()
    {

    }
    
    public override bool init(BattleMap world, SpellModel spellModel, Point centerCell, BattleMapGameEntity entityTarget, GameTrigger gameTrigger, Effect effect)
    {
        base.init(world, spellModel, centerCell, entityTarget, gameTrigger, effect);

        AOEMaxCount aoeMaxCount = new AOEMaxCount( this,
            new GameTrigger.TriggerProfile(spellModel.AffectTeam, spellModel.AffectEntities,
            spellModel.Shared, spellModel.TID, spellModel.TriggerTargetPerSec, spellModel.StartDelay, spellModel.DurationActive, spellModel.Radius, centerCell, 0, 0, Vector2.zero, 0, GameTriggerRegion.Shape.Circular),
            MessageType.Msg_TransformTo, spellModel, centerCell, spellModel.MaxUnits);
        // When that area's trigger is removed, the spell is removed from the battle map as well.
        aoeMaxCount.gameTrigger.OnRemoveTrigger += removeTriggerHandler;
        return true;
    }
}
