using System;
using System.IO;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts from an empty world, with its own PlayerPrefs folder.</summary>
public abstract class TestWorld : IDisposable
{
    protected TestWorld()
    {
        PlayerLoop.Reset();
        PlayerPrefs.Directory = Path.Combine(Path.GetTempPath(), "garnovik-tests-" + Guid.NewGuid().ToString("N"));
        PlayerPrefs.SetString("TUTURIAL_STEPS", "5"); // a player past the tutorial, unless a test says otherwise
    }

    public virtual void Dispose() => PlayerLoop.Reset();

    /// <summary>Runs host input lines and returns what they printed.</summary>
    protected static string Host(params string[] lines)
    {
        var old = Console.Out;
        var sw = new StringWriter();
        Console.SetOut(sw);
        try { foreach (var l in lines) Program.Run(l); }
        finally { Console.SetOut(old); }
        return sw.ToString();
    }
}
