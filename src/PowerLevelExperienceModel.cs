/// <summary>
/// One player level, named by its number (data/PowerLevelExperienceModel.csv): MaxExp is the
/// experience that takes a player from this level to the next. Total experience counts from 0 at
/// level 1.
/// </summary>
public class PowerLevelExperienceModel : BaseModel<PowerLevelExperienceModel>
{
    public string Name;
    public int MaxExp;

    public static int getMaxXP(int level)
    {
        return FindByName(level.ToString()).MaxExp;
    }

    /// <summary>The total experience needed to finish levels 1 to <paramref name="level"/>.</summary>
    public static int getAcumXP(int level)
    {
        int sum = 0;
        for (int l = 1; l <= level; l++)
            sum += getMaxXP(l);
        return sum;
    }

    /// <summary>The level a total experience reaches and the experience gained inside that level; the last level keeps any excess.</summary>
    public static void getLevelAndRemainingXP(int totalXP, out int level, out int remainingXP)
    {
        level = 1;
        remainingXP = totalXP;
        PowerLevelExperienceModel row = FindByName("1");
        while (row != null && remainingXP >= row.MaxExp && FindByName((level + 1).ToString()) != null)
        {
            remainingXP -= row.MaxExp;
            level++;
            row = FindByName(level.ToString());
        }
    }
}
