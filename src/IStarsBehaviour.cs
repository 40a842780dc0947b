/// <summary>How an attack wins its stars.</summary>
public interface IStarsBehaviour
{
    /// <summary>The stars won with this share of the base destroyed (0 to 1) and the town hall's state.</summary>
    int calculateStars(float percentageDestroyed, bool townHallDestroyed);
}
