using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Picks what a chest holds from its model: Items (with ItemLevels) weighted by Probs.
/// </summary>
public class ChestProb
{
    public enum ProbType
    {
        /// <summary>A weighted random draw.</summary>
        Random,
        /// <summary>The most likely content (the first of equal weights).</summary>
        Choosen
    }

    /// <summary>The item model drawn from the chest, or null for a chest without contents (or no chest).</summary>
    public ItemModel getBestItemModel(ChestModel chest, ProbType type)
    {
        int n = chest == null || chest.Items == null ? 0 : chest.Items.Length;
        if (n == 0)
            return null;
        int pick = 0;
        if (type == ProbType.Choosen)
        {
            for (int i = 1; i < n; i++)
                if (weight(chest, i) > weight(chest, pick))
                    pick = i;
        }
        else
        {
            int total = 0;
            for (int i = 0; i < n; i++)
                total += weight(chest, i);
            int roll = UnityEngine.Random.Range(0, total);
            while (pick < n - 1 && roll >= weight(chest, pick))
            {
                roll -= weight(chest, pick);
                pick++;
            }
        }
        int level = chest.ItemLevels != null && pick < chest.ItemLevels.Length && chest.ItemLevels[pick] > 0 ? chest.ItemLevels[pick] : 1;
        return BaseModel<ItemModel>.getByTID(chest.Items[pick], level);
    }

    private static int weight(ChestModel chest, int i)
    {
        return chest.Probs != null && i < chest.Probs.Length ? Mathf.Max(0, chest.Probs[i]) : 0;
    }
}
