/*
 * Records researched levels per TID in a dictionary, where a type with no stored level reads as
 * level 1.
 */
using UnityEngine;
using System.Collections.Generic;

public class ResearchInfo
{
  private Dictionary<TID, int> tidLevel;
  
  public ResearchInfo()
  {
    this.tidLevel = new Dictionary<TID, int>();
  }

  public void DebugTest()
  {
    Debug.Log("Researched By debug");

    this.setLevel(TID.TID_FOOTMAN, 3);
    this.setLevel(TID.TID_ARCHER, 2);
  }

  public Dictionary<TID, int> getAllResearch()
  {
    return tidLevel;
  }

  /// <summary>
  /// A missing entry and a stored value of 0 or less both return 1. Example: nothing stored gives
  /// 1, and a stored 3 gives 3.
  /// </summary>
  public int getLevel(TID tid)
  {
    int level = 0;
    tidLevel.TryGetValue(tid, out level);

    return level > 0 ? level : 1;
  }

  public void setLevel(TID tid, int level)
  {
    this.tidLevel[tid] = level;
  }
}
