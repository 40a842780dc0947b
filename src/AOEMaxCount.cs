/*
 * Collects every distinct entity the area trigger reports and keeps only the maxCount entities
 * whose cells are nearest the given center cell. It messages all of them when the trigger is
 * removed. The base constructor registers the trigger and subscribes onTriggerHandler. Because
 * that method is virtual, the subscription resolves to the override here, so hits are buffered
 * instead of messaged at once. A sorted array ordered by squared tile distance holds the kept
 * entities, and an id map stops a repeated report from entering twice.
 */
using System.Collections.Generic;
using C5;
using PelriTor.Framework.TriggerSys;

/**
 * This AOE shoots a message to the N entities nearest to the center of the AOE
 */
public class AOEMaxCount: AOE
{
    int maxCount;    
    System.Collections.Generic.IDictionary<int, bool> entitiesTriggeredUnique;    
    Point centerCell;
    private struct EntityProfile
    {
        public BattleMapGameEntity entity;
        /// <summary>
        /// Holds the squared tile distance from centerCell as returned by distSq, not a plain tile
        /// count.
        /// </summary>
        public int tileDistTocenter;
        internal class CompareEntityProfile : System.Collections.Generic.IComparer<EntityProfile>
        {
            /// <summary>
            /// Equal distances are ordered by entity id, since SortedArray treats a result of 0 as
            /// a duplicate and would not add the second entity.
            /// </summary>
            public int Compare(EntityProfile x, EntityProfile y)
            {
                int result = 0;
                if(x.tileDistTocenter > y.tileDistTocenter)
                {
                    result = 1;
                }
                else if (x.tileDistTocenter < y.tileDistTocenter)
                {
                    result = -1;
                }
                else
                {
                    result = x.entity.getID().CompareTo(y.entity.getID());
                }
                return result;
            }
        }
    }
    private SortedArray<EntityProfile> entitiesTriggered;


    public AOEMaxCount(BattleMapGameEntity entity, GameTrigger.TriggerProfile profile, MessageType msg, 
        object extraInfo, Point centerCell, int maxCount) 
         : base(entity, profile, msg, extraInfo) 
    {
        this.centerCell = centerCell;
        this.maxCount = maxCount;
        // Both containers are sized by maxCount, the most entities this instance keeps at any
        // time.
        this.entitiesTriggered = new SortedArray<EntityProfile>(maxCount, new EntityProfile.CompareEntityProfile());
        this.entitiesTriggeredUnique = new Dictionary<int, bool>(maxCount);
        // Delivery waits for trigger removal: this handler messages whatever is left in
        // entitiesTriggered at that moment.
        gameTrigger.OnRemoveTrigger += onRemoveTriggerHandler;
    }

    protected override void onTriggerHandler(BattleMapGameEntity entity)
    {
        int id = entity.getID();
        // The id is recorded even when insertEntityFromCenter rejects the entity, so a later
        // report of the same entity, even from a closer cell, is ignored.
        if (!entitiesTriggeredUnique.ContainsKey(id))
        {
            insertEntityFromCenter(entity);
            entitiesTriggeredUnique.Add(id, true);
        }
    }

    /// <summary>
    /// When trigger is removed send a message for selected entities
    /// </summary>
    private void onRemoveTriggerHandler()
    {
        //Send every entity inside the space allow
        int count = entitiesTriggered.Count;
        // Walks from the last index down, so the farthest kept entity is messaged first and the
        // nearest last; base.onTriggerHandler sends the message straight away.
        while (count-- > 0)
        {            
            base.onTriggerHandler(entitiesTriggered[count].entity);
        }
    }

    private void insertEntityFromCenter(BattleMapGameEntity entity)
    {
        int distSq = centerCell.distSq(entity.cell);
        // Once full, the last slot holds the farthest kept entity, and a newcomer replaces it only
        // if strictly closer. Example with maxCount 2 and stored distances 1 and 4: a newcomer at
        // distance 3 evicts 4, while one at 4 or 5 is dropped.
        if (entitiesTriggered.Count == maxCount)
        {            
            if (entitiesTriggered[maxCount - 1].tileDistTocenter > distSq)
            {
                entitiesTriggered.RemoveAt(maxCount - 1);
                entitiesTriggered.Add(createEntityProfile(entity, distSq));
            }
        }
        else
        {
            entitiesTriggered.Add(createEntityProfile(entity, distSq));
        }
    }

    private EntityProfile createEntityProfile(BattleMapGameEntity entity, int tileDistFromCenter)
    {
        EntityProfile profile = new EntityProfile();
        profile.entity = entity;
        profile.tileDistTocenter = tileDistFromCenter;
        return profile;
    }
}
