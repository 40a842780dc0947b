using System.Collections.Generic;

/// <summary>
/// The attacker's items in one battle, with the battle mana that pays for spells. One item is
/// selected (the first at the start); BattleMap spawns the selected item and then calls
/// spawnSelectedItem, which uses it up and keeps the spawn (item index and cell) for the recorder.
/// </summary>
public class AttackItems
{
    public struct Spawn
    {
        public int item;
        public Point cell;
    }

    private readonly List<AttackItem> items;
    private readonly List<Spawn> spawns = new List<Spawn>();
    private readonly int startMana;
    private int currentMana;
    private int selected;

    public AttackItems(IList<AttackItem> items, int mana)
    {
        this.items = new List<AttackItem>(items);
        foreach (AttackItem item in this.items)
            item.setOwner(this);
        startMana = currentMana = mana;
    }

    public IList<AttackItem> getItems() { return items; }

    /// <summary>The selected item; null when there are no items.</summary>
    public AttackItem getItemSelected()
    {
        return selected < items.Count ? items[selected] : null;
    }

    public void selectItem(int index) { selected = index; }

    public int getStartMana() { return startMana; }

    public int getCurrentMana() { return currentMana; }

    /// <summary>Mana won in the battle (stolen from the defender).</summary>
    public void addMana(int mana) { currentMana += mana; }

    /// <summary>The selected item was spawned at cell: it is used up (a spell pays its mana) and the spawn kept.</summary>
    public void spawnSelectedItem(Point cell)
    {
        AttackItem item = getItemSelected();
        currentMana -= item.getManaCost();
        item.addSpawn();
        spawns.Add(new Spawn { item = selected, cell = new Point(cell.x, cell.y) });
    }

    /// <summary>Every spawn of the battle, in order.</summary>
    public IList<Spawn> getSpawns() { return spawns; }

    /// <summary>True while a unit or squad item can still be spawned.</summary>
    public bool hasArmyLeft()
    {
        foreach (AttackItem item in items)
        {
            if (item.getAttackItemTID() != TID.TID_ATTACK_ITEM_SPELL && item.canSpawn())
                return true;
        }
        return false;
    }
}
