/*
 * Gathers every distinct entity the area trigger reports, sorted by squared distance from a center
 * cell. When the trigger is removed, it messages them nearest first until a housing-space budget
 * is spent. As with the count-limited variant, the base constructor's subscription resolves to the
 * override here, so hits are buffered instead of messaged at once. No entity is dropped at
 * collection time; the budget is applied only on removal.
 */
using System.Collections.Generic;
using C5;
using PelriTor.Framework.TriggerSys;

/**
 * This AOE shoots a message to the entities nearest to the center of the AOE, up to a total housing space
 */
public class AOEMaxHousingSpace : AOE
{
    int maxHousingSpace;
    int currentHousingSpace;
    System.Collections.Generic.IDictionary<int, bool> entitiesTriggeredUnique;
    Point centerCell;
    private struct EntityProfile
    {
        public BattleMapGameEntity entity;
        public int tileDistTocenter;
        internal class CompareEntityProfile : System.Collections.Generic.IComparer<EntityProfile>
        {
            public int Compare(EntityProfile x, EntityProfile y)
            {
                // Returns 1 for equal distances, so two profiles never compare as equal and
                // entities at the same distance are all kept.
                return x.tileDistTocenter >= y.tileDistTocenter ? 1 : -1;
            }
        }
    }
    private SortedArray<EntityProfile> entitiesTriggered;


    public AOEMaxHousingSpace(BattleMapGameEntity entity, GameTrigger.TriggerProfile profile, MessageType msg,
        object extraInfo, Point centerCell, int maxHousingSpace)
         : base(entity, profile, msg, extraInfo)
    {
        this.centerCell = centerCell;
        this.maxHousingSpace = maxHousingSpace;
        this.entitiesTriggered = new SortedArray<EntityProfile>(maxHousingSpace, new EntityProfile.CompareEntityProfile());
        this.entitiesTriggeredUnique = new Dictionary<int, bool>(maxHousingSpace);
        gameTrigger.OnRemoveTrigger += onRemoveTriggerHandler;
    }

    protected override void onTriggerHandler(BattleMapGameEntity entity)
    {
        int id = entity.getID();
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
        // Unsubscribes first, so this handler runs at most once for this instance.
        gameTrigger.OnRemoveTrigger -= onRemoveTriggerHandler;
        int totalEntities = entitiesTriggered.Count;
        // maxHousingSpace itself is spent as the budget, and the loop stops once it reaches zero.
        // An entity that does not fit is skipped while smaller, farther ones may still fit. With
        // budget 10 and sizes 6, 5, 4 in distance order: 6 is taken (4 left), 5 is skipped, and 4
        // is taken (0 left).
        for (int i = 0; i < totalEntities && maxHousingSpace > 0; ++i)
        {
            BattleMapGameEntity entity = entitiesTriggered[i].entity;
            // Dead or disabled entities are skipped without using any budget.
            if (entity.isDead() || entity.isDisabled()) continue;
            int housingSpace = entity.getCommonModel().getHousingSpace();
            if (maxHousingSpace - housingSpace >= 0)
            {
                maxHousingSpace -= housingSpace;
                base.onTriggerHandler(entity);
            }
        }
    }

    private void insertEntityFromCenter(BattleMapGameEntity entity)
    {
        int distSq = centerCell.distSq(entity.cell);
        entitiesTriggered.Add(createEntityProfile(entity, distSq));
    }

    private EntityProfile createEntityProfile(BattleMapGameEntity entity, int tileDistFromCenter)
    {
        EntityProfile profile = new EntityProfile();
        profile.entity = entity;
        profile.tileDistTocenter = tileDistFromCenter;
        return profile;
    }
}
