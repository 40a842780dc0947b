/// <summary>The honour paid to the ranks RankFrom..RankTo (data/HonorPayoutModel.csv).</summary>
public class HonorPayoutModel : BaseModel<HonorPayoutModel>
{
    public string Name;
    public int RankFrom;
    public int RankTo;
    public int HonorPayout;
}
