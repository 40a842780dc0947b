using System.Collections.Generic;

/// <summary>
/// The game's entities by id: the MessageDispatcher finds the receiver of each telegram here.
/// An entity is registered under the id it has when registered; a later entity with the same id
/// takes its place.
/// </summary>
public class EntityManager
{
    private readonly Dictionary<int, BaseGameEntity> entities = new Dictionary<int, BaseGameEntity>();

    public static EntityManager Instance { get { return Singleton<EntityManager>.Instance; } }

    public void registerEntity(BaseGameEntity entity)
    {
        entities[entity.getID()] = entity;
    }

    /// <summary>Removes the entity if its id still names it.</summary>
    public void removeEntity(BaseGameEntity entity)
    {
        BaseGameEntity registered;
        if (entities.TryGetValue(entity.getID(), out registered) && ReferenceEquals(registered, entity))
            entities.Remove(entity.getID());
    }

    /// <summary>The entity with this id, or null. A destroyed one reads as null, as in Unity.</summary>
    public BaseGameEntity getEntityFromID(int id)
    {
        BaseGameEntity entity;
        if (!entities.TryGetValue(id, out entity))
            return null;
        return entity == null ? null : entity;
    }

    public void clear()
    {
        entities.Clear();
    }
}
