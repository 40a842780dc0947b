/// <summary>
/// The main player's league (LeaguesModel, by crowns). After a battle, checkStateChanged compares
/// the league of the new crowns with the league of the crowns the player has; reaching a higher one
/// is a promotion, told once by hasAnyPromoteLeague.
/// </summary>
public class Leagues
{
    private bool promoted;

    public void checkStateChanged(int newCrowns)
    {
        int crowns = Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo().getCrowns();
        LeaguesModel current = LeaguesModel.getByCrowns(crowns);
        LeaguesModel next = LeaguesModel.getByCrowns(newCrowns);
        if (current != null && next != null && next.MinCrowns > current.MinCrowns)
            promoted = true;
    }

    /// <summary>True once after a promotion (the promotion dialog shows it).</summary>
    public bool hasAnyPromoteLeague()
    {
        bool result = promoted;
        promoted = false;
        return result;
    }
}
