/*
 * Checks the account and leaderboard flow through the Play harness: the first start registers and
 * logs in a generated user, username changes are validated, a wrong password is refused, and an
 * offline start shows an error. Pointing PLAYERPREFS at another file before play.Start() gives a
 * second save with no session on the same dashboard.json, so that start registers a second player
 * on the same board.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Vellerel;
using Xunit;

public class LeaderboardTests
{
    /// <summary>
    /// Reads the Rank, Name and Score texts of row i in that order, so a row compares against an
    /// array such as {"1", name, "0"}.
    /// </summary>
    static string[] Row(Play play, int i) =>
        new[] { "Rank", "Name", "Score" }.Select(c => play.Text("Canvas/Leaderboard/" + i + "/" + c)).ToArray();

    [Fact]
    public void FirstStartRegistersLogsInAndShowsTheBoard()
    {
        using var play = new Play();
        string name = ApiHandler.user.Username;
        // The regex is anchored at both ends, so only "user" followed by exactly five digits
        // matches.
        Assert.Matches(new Regex("^user[0-9]{5}$"), name);
        Assert.StartsWith("Bearer ", PlayerPrefs.GetString("TC_SESSION"));
        Assert.Equal(name, play["Canvas/Username"].GetComponent<InputField>().text);
        Assert.False(play.Active("Canvas/Loading"));
        Assert.Equal(new[] { "1", name, "0" }, Row(play, 1));
        Assert.Equal(new Color32(255, 195, 38, 255), (Color32)play["Canvas/Leaderboard/1/Name"].GetComponent<Text>().color);

        // A restart on the same files keeps the user and still shows exactly one Row(Clone), so a
        // second run neither registers again nor duplicates rows.
        play.Start();
        Assert.Equal(new[] { "1", name, "0" }, Row(play, 1));
        Assert.Single(Program.Find("Canvas/Leaderboard/*"), g => g.name == "Row(Clone)");

        Environment.SetEnvironmentVariable("PLAYERPREFS", Path.Combine(play.Folder, "other.json"));
        play.Start();
        Assert.NotEqual(name, ApiHandler.user.Username);
        Assert.Equal(new[] { "1", name, "0" }, Row(play, 1));
        // Both players have score 0 and the first user keeps rank 1.
        Assert.Equal(new[] { "2", ApiHandler.user.Username, "0" }, Row(play, 2));
    }

    [Fact]
    public void ChangeUsernameChecksLengthAndTakenNames()
    {
        using var play = new Play();
        string first = ApiHandler.user.Username;
        Environment.SetEnvironmentVariable("PLAYERPREFS", Path.Combine(play.Folder, "other.json"));
        play.Start();
        // Types the name, clicks the button, waits 0.1 s and returns the message text shown.
        string Change(string name)
        {
            play.Run("type Canvas/Username " + name, "click Canvas/ChangeUsername", "wait 0.1");
            return play.Text("Canvas/Message/Text");
        }
        const string invalid = "Please enter a valid username. Min length: 6.";
        Assert.Equal(invalid, Change("abcde"));
        // Eight spaces get the same message as a five-letter name, even though the string is eight
        // characters long.
        Assert.Equal(invalid, Change("        "));
        // The first save's name is already taken on the shared board.
        Assert.Equal("Username already exists.", Change(first));
        Assert.Equal("Username successfully changed.", Change("Champion"));
        Assert.Equal(new[] { "2", "Champion", "0" }, Row(play, 2));
        Assert.Equal("Champion", PlayerPrefs.GetString("TC_UNAME"));
        Assert.Contains("\"username\": \"Champion\"", File.ReadAllText(Path.Combine(play.Folder, "dashboard.json")));
    }

    [Fact]
    public void LoginWithAWrongPasswordIsRefused()
    {
        using var play = new Play();
        ErrorCode? error = null;
        ApiHandler.Instance.StartCoroutine(ApiHandler.Login(ApiHandler.user.Username, "wrong", () => error = null, e => error = e));
        play.Run("wait 0.1");
        Assert.Equal(ErrorCode.INCORRECT_LOGIN_CREDENTIALS, error);
    }

    [Fact]
    public void OfflineTheBoardIsRefusedAndTheMenuSaysSo()
    {
        using var play = new Play();
        play.Start(online: false);
        Assert.True(play.Active("Canvas/NoInternet"));
        Assert.Equal("COULD NOT RETRIEVE LEADERBOARD. CHECK YOUR INTERNET CONNECTION.", play.Text("Canvas/NoInternet/Error"));
        bool saved = false;
        ApiHandler.user.SetScore(3, 7, () => saved = true);
        play.Run("wait 0.1");
        Assert.False(saved);

        PlayerPrefs.DeleteAll();
        play.Start(online: false);
        Assert.False(ApiHandler.user.IsLoggedIn());
        ErrorCode? error = null;
        ApiHandler.Instance.StartCoroutine(ApiHandler.GetLeaderboard(b => error = null, e => error = e));
        // The assertion runs with no wait, so UNAUTHORIZED is reported before any request
        // completes.
        Assert.Equal(ErrorCode.UNAUTHORIZED, error);
    }
}
