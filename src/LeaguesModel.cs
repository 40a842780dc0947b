/// <summary>A league from MinCrowns up (data/LeaguesModel.csv) and its badge.</summary>
public class LeaguesModel : BaseModel<LeaguesModel>
{
    public string Name;
    public int MinCrowns;
    public string ExportName;

    /// <summary>The highest league the crowns reach (the first league below it).</summary>
    public static LeaguesModel getByCrowns(int crowns)
    {
        LeaguesModel best = null;
        foreach (LeaguesModel row in getAllExcelRows())
        {
            if (best == null || (row.MinCrowns <= crowns && row.MinCrowns > best.MinCrowns))
                best = row;
        }
        return best;
    }
}
