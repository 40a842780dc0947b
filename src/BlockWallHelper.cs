/// <summary>
/// Helper held by a wall selection; it carries no state of its own.
/// </summary>
public class BlockWallHelper
{
}
