/// <summary>
/// The main player's mana bookkeeping around a battle: which spell house makes the mana, and the mana
/// stored and still queued in the spell house when the battle started (UnitProductionManager.reset
/// records them as the battle mode starts), so the battle's mana use can be settled afterwards.
/// </summary>
public class ManaSys
{
    private int spellHouseID = -1;
    private int spellHouseLevel;
    private bool spellHouseBeforeBattle;
    private int manaBeforeBattle;
    private int manaUnitsInQueueBeforeBattle;

    public void setSpellHouseIDAndLvl(int id, int level)
    {
        spellHouseID = id;
        spellHouseLevel = level;
    }

    public int getSpellHouseID()
    {
        return spellHouseID;
    }

    public int getSpellHouseLevel()
    {
        return spellHouseLevel;
    }

    /// <summary>
    /// Records the state at the start of a battle. The player has a spell house when one is known or
    /// when there is room for mana (only spell houses store it).
    /// </summary>
    public void saveStateBeforeBattle(int mana, int maxMana, int manaUnitsInQueue)
    {
        manaBeforeBattle = mana;
        manaUnitsInQueueBeforeBattle = manaUnitsInQueue;
        spellHouseBeforeBattle = spellHouseID >= 0 || maxMana > 0;
    }

    public bool hasSpellHouse()
    {
        return spellHouseBeforeBattle || spellHouseID >= 0;
    }

    public int getManaBeforeBattle()
    {
        return manaBeforeBattle;
    }

    public int getManaUnitsInQueueBeforeBattle()
    {
        return manaUnitsInQueueBeforeBattle;
    }
}
