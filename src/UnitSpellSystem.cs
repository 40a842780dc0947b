using System.Collections.Generic;

/// <summary>
/// The spells acting on a unit (e.g. attack-building or move-to-area), in the order they reached
/// it. The current spell is the latest one that is still in play.
/// </summary>
public class UnitSpellSystem
{
    private Unit owner;
    private List<Spell> spells = new List<Spell>(2);

    public UnitSpellSystem(Unit owner)
    {
        this.owner = owner;
    }

    /// <summary>Adds a spell; a spell already acting on the unit moves to the end.</summary>
    public void addSpell(Spell spell)
    {
        spells.Remove(spell);
        spells.Add(spell);
    }

    /// <summary>The latest spell still in play, or null; spells that ended are dropped.</summary>
    public Spell getCurSpell()
    {
        for (int i = spells.Count - 1; i >= 0; i--)
        {
            Spell s = spells[i];
            if (s != null && !s.isDead() && !s.isDisabled())
            {
                return s;
            }
            spells.RemoveAt(i);
        }
        return null;
    }

    public bool isSpellPressent()
    {
        return getCurSpell() != null;
    }
}
