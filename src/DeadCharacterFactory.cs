using UnityEngine;

/// <summary>
/// Makes the corpses units leave on the battle map, from a pool of "items/units/DeadCharacter"
/// objects. A corpse's model is the unit model's DeadBody.
/// </summary>
public class DeadCharacterFactory
{
    private const string POOL_NAME = "DeadCharacter";
    private BattleMap world;

    public DeadCharacterFactory(BattleMap world, Transform container)
    {
        this.world = world;
        PoolSystem.initPrefabPool(POOL_NAME, Resources.Load<GameObject>("items/units/DeadCharacter"), container, 0, 20);
    }

    public DeadCharacter create(UnitModel unitModel, Team team, Point cell, Utils.Orientation or)
    {
        DeadCharacterModel model = DeadCharacterModel.FindByName(unitModel.DeadBody, 1);
        GameObject go = PoolSystem.newObject(POOL_NAME);
        go.name = model.Name;
        DeadCharacter dc = go.GetComponent<DeadCharacter>();
        if (dc == null)
        {
            dc = go.AddComponent<DeadCharacter>();
        }
        dc.init(model, unitModel, world, team, new Point(cell.x, cell.y), or, AdminID.getNextValidID());
        return dc;
    }

    /// <summary>Takes the corpse off the entity registry and back to the pool (once: a freed corpse is inactive).</summary>
    public void free(DeadCharacter dc)
    {
        if (dc == null || !dc.gameObject.activeSelf)
        {
            return;
        }
        Singleton<EntityManager>.Instance.removeEntity(dc);
        PoolSystem.free(POOL_NAME, dc.gameObject);
    }
}
