using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

/// <summary>
/// The game server stand-in, started once for the tests that need it, on a free port of 127.0.0.1; GAME_SERVER points
/// the game at it. Lines() is what it has printed so far.
/// </summary>
public sealed class ServerFixture : IDisposable
{
    readonly Process process;
    readonly StringBuilder output = new StringBuilder();

    public ServerFixture()
    {
        var probe = new TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start();
        int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        string address = "127.0.0.1:" + port;
        Environment.SetEnvironmentVariable("GAME_SERVER", address);
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "GameServer.dll"))
        {
            RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
        };
        start.Environment["GAME_SERVER"] = address;
        process = Process.Start(start);
        process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        for (int i = 0; i < 100 && !Lines().Contains("listening"); i++) Thread.Sleep(100);
    }

    public string Lines() { lock (output) return output.ToString(); }

    public void Dispose()
    {
        try { process.Kill(true); } catch (InvalidOperationException) { }
    }
}

[Xunit.CollectionDefinition("server")]
public class ServerCollection : Xunit.ICollectionFixture<ServerFixture> { }

/// <summary>A test world that plays the game from its start against the server stand-in, frames paced in real time.</summary>
[Xunit.Collection("server")]
public abstract class GameWorld : TestWorld
{
    protected readonly ServerFixture server;

    protected GameWorld(ServerFixture server)
    {
        this.server = server;
        PlayerLoop.RealTime = true;
        // The game's GUI pools are static and made once (a device starts the game once): each test's new world makes them again.
        foreach (var f in typeof(PoolSystem).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public))
            if (f.FieldType == typeof(PrefabPool)) f.SetValue(null, null);
        // So are the entities' static events, which a world quit in a battle leaves subscribed (a device's process ends).
        foreach (var f in typeof(GarnoVik.BattleMapGameEntity).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic))
            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(null, null);
    }

    /// <summary>A battle left open is closed as the next scene would: its mode leaves the entities' static events.</summary>
    public override void Dispose()
    {
        UnityEngine.Object.FindObjectOfType<BattleMap>()?.getAttackManager()?.onGameClose();
        base.Dispose();
        PlayerLoop.RealTime = false;
    }

    /// <summary>Builds the scene and runs frames until the village has loaded (or maxFrames).</summary>
    protected void StartVillage(int maxFrames = 300)
    {
        Scene.Build();
        for (int i = 0; i < maxFrames && !VillageLoaded(); i++) PlayerLoop.RunFrame();
    }

    protected static bool VillageLoaded()
    {
        var scene = SceneManager.Instance.getCurScene();
        return scene != null && scene.getOpenMode() == EScene.Village && !SceneManager.Instance.isLoadingScene();
    }

    /// <summary>Runs frames until cond holds (or maxFrames); true when it holds.</summary>
    protected static bool RunUntil(Func<bool> cond, int maxFrames = 300)
    {
        for (int i = 0; i < maxFrames && !cond(); i++) PlayerLoop.RunFrame();
        return cond();
    }
}
