/*
 * Declares a treasure-chest factory whose creation method takes a TID and a level.
 */
using UnityEngine;

public class TreasureChestFactory
{

    public TreasureChestFactory()
    {
        
    }

    public void createTreasureChest(TID TID, int level)
    {

    }

}
