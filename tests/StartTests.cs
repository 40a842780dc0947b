using UnityEngine;
using Xunit;

public class StartTests : GameWorld
{
    public StartTests(ServerFixture server) : base(server) { }

    [Fact]
    public void TheGameSignsUpLoadsTheVillageAndSignsInAgainOnTheNextStart()
    {
        StartVillage();
        Assert.True(VillageLoaded());
        var names = new System.Collections.Generic.List<string>();
        foreach (Building b in BattleMap.Instance.getAllBuidings()) names.Add(b.buildingModel.Name);
        Assert.Contains("Town Hall", names);
        Assert.Contains("Cannon", names);
        Assert.Equal(5, names.FindAll(n => n == "Wall").Count);
        Assert.True(RunUntil(() => server.Lines().Contains("io authenticate")));
        string uid = SaveSys.getString(SaveSys.Persistent.LOGIN_USER_ID.ToString(), "", SaveSys.Mode.Local);
        Assert.NotEqual("", uid);

        PlayerLoop.Reset();
        int signUps = Count(server.Lines(), "POST /signup");
        StartVillage();
        Assert.True(VillageLoaded());
        Assert.Equal(signUps, Count(server.Lines(), "POST /signup"));
        Assert.Contains("POST /login uid=" + uid, server.Lines());
    }

    static int Count(string s, string what) => (s.Length - s.Replace(what, "").Length) / what.Length;
}
