using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GarnoVik;

/// <summary>
/// Class handling the spells that targets the same entity and have the same TID
/// </summary>
public class SharedSpells
{
    /// <summary>
    /// Each entity ID maps to the spells currently applied to it; at most one per spell TID is
    /// expected.
    /// </summary>
    private IDictionary<Int32, List<Spell>> affectingSellsOnEntity; /* entities id with spells utilizing it */

    public SharedSpells()
    {
        affectingSellsOnEntity = new Dictionary<Int32, List<Spell>>();
    }

    public Spell findSpellEqualAffectOnEntity(Spell spell, Int32 entityID)
    {
        List<Spell> spellsAffectingEntity;

        if (affectingSellsOnEntity.TryGetValue(entityID, out spellsAffectingEntity))
        {
            Int32 i = spellsAffectingEntity.Count;
            // Scans backwards and returns the last match; with the one-per-TID rule there is only
            // one.
            while (i-- > 0)
            {
                if (spellsAffectingEntity[i].spellModel.TID == spell.spellModel.TID)
                {
                    return spellsAffectingEntity[i];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Tries to apply effect on entity.
    /// If there's already a spell with the same TID applied on the entity, the apply will fail.
    /// </summary>
    private bool tryToApplyEffectOnEntity(Spell spell, Int32 entityID, Boolean skipSearch = false)
    {
        List<Spell> spellsAffectingEntity;

        if (affectingSellsOnEntity.TryGetValue(entityID, out spellsAffectingEntity))
        {
            // With skipSearch the duplicate check is bypassed, so the caller must already have
            // removed or overridden any same-TID spell.
            if (skipSearch == false)
            {
                Int32 i = spellsAffectingEntity.Count;
                while (i-- > 0)
                {
                    if (spellsAffectingEntity[i].spellModel.TID == spell.spellModel.TID)
                    {
                        return false;
                    }
                }
            }

            spellsAffectingEntity.Add(spell);
        }
        else
        {
            // Capacity 1 because most entities carry a single effect.
            spellsAffectingEntity = new List<Spell>( 1 );
            spellsAffectingEntity.Add(spell);
            affectingSellsOnEntity.Add(entityID, spellsAffectingEntity);
        }

        return true;
    }

    /// <summary>
    /// Use this before calling Spell.init()
    /// </summary>
    public void applyEffectOnEntity(Spell spell, Int32 entityID)
    {
        // Always appends, even right after overrideEffectFromEntity replaced a same-TID entry, so
        // the list can then hold the new spell twice.
        tryToApplyEffectOnEntity(spell, entityID, true);
    }

    /// <summary>
    /// Removes an effect from an entity when the effect expires
    /// </summary>
    public Boolean removeEffectFromEntity(Spell spell, Int32 entityID)
    {
        List<Spell> spellsAffectingEntity;

        if (affectingSellsOnEntity.TryGetValue(entityID, out spellsAffectingEntity))
        {
            Int32 i = spellsAffectingEntity.Count;
            while (i-- > 0)
            {
                if (spellsAffectingEntity[i].spellModel.TID == spell.spellModel.TID)
                {
                    // Removes only the first same-TID entry found, not the given spell instance,
                    // so a newer spell that replaced this one can be removed by the old one's
                    // destroy.
                    spellsAffectingEntity.RemoveAt(i);
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Overrides an effect from an entity when the effect has to be replaced
    /// </summary>
    public Boolean overrideEffectFromEntity(Spell newSpell, Int32 entityID)
    {
        List<Spell> spellsAffectingEntity;

        if (affectingSellsOnEntity.TryGetValue(entityID, out spellsAffectingEntity))
        {
            Int32 i = spellsAffectingEntity.Count;
            while (i-- > 0)
            {
                if (spellsAffectingEntity[i].spellModel.TID == newSpell.spellModel.TID)
                {
                    // Replaces in place, so the list keeps its length and order.
                    spellsAffectingEntity[i] = newSpell;
                    return true;
                }
            }
        }

        return false;
    }

    public void clear()
    {
        affectingSellsOnEntity.Clear();
    }
}
