using GarnoVik.Game;

/// <summary>
/// Opening a chest item: the prize is the content the chest already names, else one drawn from the
/// chest. The chest's slot then holds the prize (same item ID) and the server is told. The reel for
/// the spin is REEL_LENGTH items drawn from the chest with the prize at getEndPos, spun for SPIN_SECONDS.
/// </summary>
public class ChestSlotMachine
{
    public const int REEL_LENGTH = 40;
    public const int END_FROM_LAST = 5;
    public const float SPIN_SECONDS = 5f;

    private readonly ItemModel[] elements;
    private readonly ItemModel prize;
    private readonly int endPos;

    public ChestSlotMachine(int itemID, TID chestTID, int level, ItemModel containsItemModel, ItemInventory itemInventory)
    {
        ChestModel chest = BaseModel<ChestModel>.getByTID(chestTID, level);
        ChestProb prob = new ChestProb();
        prize = containsItemModel ?? prob.getBestItemModel(chest, ChestProb.ProbType.Random);

        elements = new ItemModel[REEL_LENGTH];
        for (int i = 0; i < REEL_LENGTH; i++)
            elements[i] = prob.getBestItemModel(chest, ChestProb.ProbType.Random);
        endPos = REEL_LENGTH - END_FROM_LAST;
        elements[endPos] = prize;

        int pos = itemInventory.getPosOfItem(itemID);
        if (pos >= 0)
            itemInventory.setItemAtPos(pos, new ItemFactory().createNewItem(itemID, 0, prize.TID, prize.Level));
        Client.sendCmd(CMD.OpenItem, itemInventory, itemID.ToString());
    }

    public ItemModel[] getElements() { return elements; }

    /// <summary>The reel index of the prize.</summary>
    public int getEndPos() { return endPos; }

    public float getTime() { return SPIN_SECONDS; }

    public ItemModel getPrize() { return prize; }
}
