// The start: plays the Unity host's part for the game in src/ and no more. It makes the scene's root objects
// (blank placeholders, as scenes are not written), runs the engine stand-in's player loop and turns the lines
// on standard input into the player's input (README.md, "The host's input lines").
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static int Main(string[] args)
    {
        Console.OutputEncoding = Encoding.UTF8;
        PlayerLoop.RealTime = true;
        Scene.Build();
        string line;
        while (!PlayerLoop.QuitRequested && (line = Console.ReadLine()) != null)
            Run(line.Trim());
        return 0;
    }

    /// <summary>Runs one input line.</summary>
    public static void Run(string line)
    {
        if (line.Length == 0 || line.StartsWith("#")) return;
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words[0])
        {
            case "frames": PlayerLoop.RunFrames(int.Parse(words[1])); break;
            case "key": PlayerLoop.PressKey(Enum.Parse<KeyCode>(words[1])); PlayerLoop.RunFrame(); break;
            case "tap":
                PlayerLoop.TouchDown(0, ParseFloat(words[1]), ParseFloat(words[2])); PlayerLoop.RunFrame();
                PlayerLoop.TouchUp(0, ParseFloat(words[1]), ParseFloat(words[2])); PlayerLoop.RunFrame();
                break;
            case "drag":
                PlayerLoop.TouchDown(0, ParseFloat(words[1]), ParseFloat(words[2])); PlayerLoop.RunFrame();
                for (int i = 1; i <= 5; i++)
                {
                    PlayerLoop.TouchMove(0, ParseFloat(words[1]) + (ParseFloat(words[3]) - ParseFloat(words[1])) * i / 5, ParseFloat(words[2]) + (ParseFloat(words[4]) - ParseFloat(words[2])) * i / 5);
                    PlayerLoop.RunFrame();
                }
                PlayerLoop.TouchUp(0, ParseFloat(words[3]), ParseFloat(words[4])); PlayerLoop.RunFrame();
                break;
            case "click":
                var button = Find(line.Substring(6).Trim())?.GetComponent<Button>(); // the path may hold spaces ("Unit Footman")
                if (button == null) Console.WriteLine("no button at " + line.Substring(6).Trim());
                else { button.onClick.Invoke(); PlayerLoop.RunFrame(); }
                break;
            case "type":
                var field = Find(words[1])?.GetComponent<InputField>();
                if (field == null) Console.WriteLine("no input field at " + words[1]);
                else { field.text = line.Substring(line.IndexOf(words[1], 5) + words[1].Length).Trim(); PlayerLoop.RunFrame(); }
                break;
            case "pause": PlayerLoop.PauseFor(ParseFloat(words[1])); break;
            case "dump": Dump(words.Length > 1 ? words[1] : null); break;
            case "quit": Application.Quit(); break;
            default: Console.WriteLine("unknown input line: " + line); break;
        }
    }

    static float ParseFloat(string s) => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture);

    static GameObject Find(string path) => GameObject.Find(path);

    /// <summary>Prints the active objects under path (all roots when null), with what each text shows.</summary>
    public static void Dump(string path)
    {
        if (path == null) { foreach (var root in Scene.Roots()) Dump(root.transform, 0); return; }
        var go = Find(path);
        if (go == null) Console.WriteLine("nothing at " + path);
        else Dump(go.transform, 0);
    }

    static void Dump(Transform t, int depth)
    {
        if (!t.gameObject.activeInHierarchy) return;
        var sb = new StringBuilder(new string(' ', depth * 2)).Append(t.name);
        // GetComponents: a placeholder would make what GetComponent asks for.
        foreach (var text in t.GetComponents<Text>())
            if (!string.IsNullOrEmpty(text.text)) sb.Append(": ").Append(text.text);
        foreach (var tmp in t.GetComponents<TMPro.TMP_Text>())
            if (!string.IsNullOrEmpty(tmp.text)) sb.Append(": ").Append(tmp.text);
        Console.WriteLine(sb.ToString());
        foreach (Transform child in t) Dump(child, depth + 1);
    }
}
