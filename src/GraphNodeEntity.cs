/// <summary>
/// An entity that stands on one cell of a world graph (the world map's nodes): the graph it belongs
/// to, its cell and the radius around its centre that a touch picks it within.
/// </summary>
public class GraphNodeEntity : BaseGameEntity
{
    public Point cell;
    protected BigMap world;
    protected float boundingRadius;

    /// <summary>Joins the entity to world under id; boundingRadius is its touch radius in world units.</summary>
    public bool init(BigMap world, float boundingRadius, int id)
    {
        this.world = world;
        this.boundingRadius = boundingRadius;
        this.id = id;
        return true;
    }

    public BigMap getWorld()
    {
        return world;
    }

    public float getBoundingRadius()
    {
        return boundingRadius;
    }
}
