/// <summary>A clan's honour band from MinHonor up (data/ClanHonorModel.csv): its badge and the badge's vertical offset.</summary>
public class ClanHonorModel : BaseModel<ClanHonorModel>
{
    public string Name;
    public int MinHonor;
    public string LevelBadgeExportName;
    public float OffsetY;

    /// <summary>The highest band the honour reaches, or null below the first.</summary>
    public static ClanHonorModel getHonorModel(int honor)
    {
        ClanHonorModel best = null;
        foreach (ClanHonorModel row in getAllExcelRows())
        {
            if (row.MinHonor <= honor && (best == null || row.MinHonor > best.MinHonor))
                best = row;
        }
        return best;
    }
}
