/*
 * Drives the host's text commands against real scene objects. "frames" advances time, "dump"
 * prints the active hierarchy with each Text's content, "click" presses a Button found by path,
 * "type" fills an InputField, and "quit" asks the player loop to stop. Host takes several commands
 * in order and returns their combined output.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HostTests : TestWorld
{
    [Fact]
    public void FramesDumpQuitRunTheSceneAndEnd()
    {
        Scene.Build();
        var ui = new GameObject("GUI");
        new GameObject("Title").transform.SetParent(ui.transform);
        ui.transform.Find("Title").gameObject.AddComponent<Text>().text = "Village";
        var hidden = new GameObject("Hidden");
        hidden.transform.SetParent(ui.transform);
        hidden.SetActive(false);

        string shown = Host("frames 5", "dump");
        // Five frames at a 1/30 s step give about 0.1667 s, compared to three decimals.
        Assert.Equal(5f / 30f, Time.time, 3);
        Assert.Contains("GUI", shown);
        // A child is indented two spaces under its parent, and a Text's content follows its name
        // after a colon.
        Assert.Contains("  Title: Village", shown);
        // Inactive objects and their subtrees are left out of the dump.
        Assert.DoesNotContain("Hidden", shown);

        Host("quit");
        Assert.True(PlayerLoop.QuitRequested);
    }

    [Fact]
    public void ClickAndTypeReachTheUI()
    {
        var go = new GameObject("Dialog");
        int clicks = 0;
        var ok = new GameObject("OK");
        ok.transform.SetParent(go.transform);
        ok.AddComponent<Button>().onClick.AddListener(() => clicks++);
        var name = new GameObject("Name");
        name.transform.SetParent(go.transform);
        name.AddComponent<InputField>();

        Host("click Dialog/OK", "type Dialog/Name Sir Lancelot");
        Assert.Equal(1, clicks);
        Assert.Equal("Sir Lancelot", name.GetComponent<InputField>().text);
        // A path without a Button produces a message in the output, not an exception.
        Assert.Contains("no button at Dialog/Missing", Host("click Dialog/Missing"));
    }
}
