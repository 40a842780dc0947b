/// <summary>The player's honor points and honor coins.</summary>
public class Honor
{
    private int points;
    private short coins;

    public void setHonor(int points, short coins)
    {
        this.points = points;
        this.coins = coins;
    }

    public int getPoints()
    {
        return points;
    }
}
