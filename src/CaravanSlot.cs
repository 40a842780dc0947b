/// <summary>A parking place for a caravan at the village: occupied by caravan, or free.</summary>
public class CaravanSlot
{
    public bool occupy;
    public Caravan caravan;
    /// <summary>The slot's cell on the battle map.</summary>
    public Point cell;

    public CaravanSlot(Point cell)
    {
        this.cell = cell;
    }
}
