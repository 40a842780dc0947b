/// <summary>
/// One thing the attacker can put on the battle map: a unit type (UnitItem), the clan support squad
/// (SquadItem) or a spell (this class, attack item TID_ATTACK_ITEM_SPELL). A unit or squad item
/// spawns until its start count is used up; a spell casts while the battle mana pays its cost.
/// </summary>
public class AttackItem
{
    private readonly TID attackItemTID;
    private readonly TID tid;
    private readonly int level;
    private readonly int startCount;
    private int spawnCount;
    private AttackItems owner;

    public AttackItem(TID attackItemTID, TID tid, int level, int startCount)
    {
        this.attackItemTID = attackItemTID;
        this.tid = tid;
        this.level = level;
        this.startCount = startCount;
    }

    /// <summary>TID_ATTACK_ITEM_UNIT, TID_ATTACK_ITEM_SQUAD or TID_ATTACK_ITEM_SPELL.</summary>
    public TID getAttackItemTID() { return attackItemTID; }

    /// <summary>The unit's or spell's TID.</summary>
    public TID getTID() { return tid; }

    public int getLevel() { return level; }

    public int getStartCount() { return startCount; }

    /// <summary>How many times the item was spawned (a spell: cast) in this battle.</summary>
    public int getSpawnCount() { return spawnCount; }

    public bool canSpawn()
    {
        if (attackItemTID == TID.TID_ATTACK_ITEM_SPELL)
            return owner.getCurrentMana() >= getManaCost();
        return spawnCount < startCount;
    }

    /// <summary>A spell's mana cost; other items cost none.</summary>
    public int getManaCost()
    {
        return attackItemTID == TID.TID_ATTACK_ITEM_SPELL ? BaseModel<SpellModel>.getByTID(tid, level).ManaCost : 0;
    }

    public void setOwner(AttackItems owner) { this.owner = owner; }

    public void addSpawn() { spawnCount++; }
}
