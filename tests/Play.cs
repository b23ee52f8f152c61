using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Vellerel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the player in process with typed commands, as a person does. Each case starts afresh:
/// its own save and leaderboard files, no object left from the case before, and the statics that a
/// new process would start without.
/// </summary>
public sealed class Play : IDisposable
{
    readonly StringWriter output = new StringWriter();
    readonly TextWriter console = Console.Out;
    public readonly string Folder = Directory.CreateTempSubdirectory("game").FullName;

    public Play(string prefs = null)
    {
        Environment.SetEnvironmentVariable("PLAYERPREFS", Path.Combine(Folder, "prefs.json"));
        Environment.SetEnvironmentVariable("DASHBOARD_DATA", Path.Combine(Folder, "dashboard.json"));
        PlayerPrefs.DeleteAll();
        if (prefs != null) File.WriteAllText(Path.Combine(Folder, "prefs.json"), prefs);
        Console.SetOut(output);
        Start();
    }

    /// <summary>Quits and starts the game again on the same files, as a second run does; gives what it printed.</summary>
    public string Start(bool online = true)
    {
        int from = output.GetStringBuilder().Length;
        Engine.Quit();
        typeof(ApiHandler).GetProperty("user").SetValue(null, null);
        ApiHandler.AppLeaderboard = null;
        Program.Start();
        if (!online) WWW.Hosts.Clear();
        Program.Wait(0.5f);
        return output.ToString().Substring(from);
    }

    /// <summary>Runs the commands and gives what they printed.</summary>
    public string Run(params string[] commands)
    {
        int from = output.GetStringBuilder().Length;
        foreach (string c in commands) Program.Run(c);
        Assert.Equal(0, UnityEngine.Debug.Errors);
        return output.ToString().Substring(from);
    }

    public GameObject this[string path] => Program.Find(path).Single();
    public string Text(string path) => this[path].GetComponent<Text>().text;
    public bool Active(string path) => this[path].activeInHierarchy;

    public const string Unlocked = "\"LS\": \"[true,true,true]\", \"LBC\": \"2030-01-01T00:00:00\"";
    public const string Bricks = "MainCanvas/Board/Bricks/";

    /// <summary>The main menu, Campaign, then the level; extra is more of the save, as JSON members.</summary>
    public static Play Level(int n, string extra = "", params string[] output)
    {
        var play = new Play("{" + Unlocked + extra + "}");
        string printed = play.Run("click Canvas/Buttons/Campaign", "click Canvas/Levels/Level" + n);
        foreach (string line in output) Assert.Contains(line, printed);
        return play;
    }

    public void Throw() => Run("down 100 0", "up 100 0", "wait 2");
    public void Land() => Run("enter MainCanvas/Stopper Balls/*", "wait 0.5");
    public void Move(int times = 1)
    {
        for (int i = 0; i < times; i++) { Throw(); Land(); }
    }

    public void Dispose()
    {
        Console.SetOut(console);
        UnityEngine.Debug.Errors = 0;
        Billing.AnswerPaid = false;
        Engine.Quit();
    }
}
