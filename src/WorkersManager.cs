using System.Collections.Generic;

/// <summary>
/// The village's builders: the player's BUILDER resource holds how many there are (max) and how
/// many are free (current). Each entity being built, upgraded, cleared or repaired holds one builder
/// until its work ends. Outside the village nothing is held.
/// </summary>
public class WorkersManager
{
    private readonly bool _isVillage;
    private readonly List<BattleMapGameEntity> _working = new List<BattleMapGameEntity>();

    public WorkersManager(bool isVillage)
    {
        _isVillage = isVillage;
    }

    /// <summary>entity starts work and takes a free builder (once, however often it is called).</summary>
    public void addWork(BattleMapGameEntity entity)
    {
        if (!_isVillage || _working.Contains(entity))
            return;
        _working.Add(entity);
        Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().modifyCurrentValue(EResource.BUILDER, -1);
    }

    /// <summary>entity's work is over and its builder is free again.</summary>
    public void removeWork(BattleMapGameEntity entity)
    {
        if (!_working.Remove(entity))
            return;
        Singleton<DataPersistent>.Instance.getMainPlayer().getResourceM().modifyCurrentValue(EResource.BUILDER, 1);
    }

    /// <summary>The working entity that finishes first (null when no builder is busy).</summary>
    public BattleMapGameEntity getEntityWithMinCompleteTime()
    {
        BattleMapGameEntity first = null;
        float firstRemaining = float.MaxValue;
        foreach (BattleMapGameEntity entity in _working)
        {
            float remaining = entity.getController().getRemainingTime();
            if (first == null || remaining < firstRemaining)
            {
                first = entity;
                firstRemaining = remaining;
            }
        }
        return first;
    }
}
