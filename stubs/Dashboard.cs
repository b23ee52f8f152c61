// Stand-in for the online leaderboard service at https://dashboard.example/api/. It runs in
// process, reached through the WWW stand-in, and keeps its users and scores in a JSON file (env
// DASHBOARD_DATA, default dashboard.json in the working folder), so later runs and other save
// files meet the same board. It answers in the service's shape: status, data, errors.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

public static class Dashboard
{
    class Account
    {
        public int id;
        public string username, email, password, api_token;
        public long? score;
    }

    static string FilePath => Environment.GetEnvironmentVariable("DASHBOARD_DATA") is string p && p != "" ? p : "dashboard.json";

    static object Fail(string field, int code, string message) =>
        new { status = false, errors = new Dictionary<string, object[]> { { field, new object[] { new { message, code } } } } };

    static object Entry(Account a, int rank) => new { rank, score = a.score, app_user_id = a.id, appuser = new { username = a.username } };

    /// <summary>Answers one request: the method, the URL, its headers and its form body.</summary>
    public static string Handle(string method, Uri url, Dictionary<string, string> headers, byte[] body)
    {
        var accounts = File.Exists(FilePath) ? JsonConvert.DeserializeObject<List<Account>>(File.ReadAllText(FilePath)) : new List<Account>();
        var form = WWW.ParseForm(body == null ? url.Query : Encoding.UTF8.GetString(body));
        form.TryGetValue("username", out string username);
        headers.TryGetValue("Authorization", out string auth);
        Account caller = accounts.FirstOrDefault(a => auth == "Bearer " + a.api_token);
        string route = method + " " + url.AbsolutePath.Substring("/api/".Length);
        object answer;
        switch (route)
        {
            case "POST application/user":
                if (string.IsNullOrEmpty(username)) answer = Fail("username", 2, "The username field is required.");
                else if (accounts.Any(a => a.username == username)) answer = Fail("username", 8, "The username has already been taken.");
                else
                {
                    var a = new Account { id = accounts.Count == 0 ? 1 : accounts.Max(x => x.id) + 1, username = username, api_token = Guid.NewGuid().ToString("N") };
                    form.TryGetValue("email", out a.email);
                    form.TryGetValue("password", out a.password);
                    accounts.Add(a);
                    answer = new { status = true, data = new { a.id, a.username } };
                }
                break;
            case "POST application/user/login":
                form.TryGetValue("password", out string password);
                Account user = accounts.FirstOrDefault(a => a.username == username && a.password == password);
                answer = user == null ? Fail("password", 9, "Incorrect username or password.") : new { status = true, data = new { user.id, user.username, user.api_token } };
                break;
            case "GET application/leaderboard/5":
                var ranked = accounts.Where(a => a.score != null).OrderByDescending(a => a.score).ThenBy(a => a.id).ToList();
                form.TryGetValue("app_user_id", out string me);
                Account own = ranked.FirstOrDefault(a => a.id.ToString() == me);
                answer = new
                {
                    status = true,
                    data = new
                    {
                        board = new { id = 5, name = "Endless", scores = ranked.Select((a, i) => Entry(a, i + 1)) },
                        me = own == null ? null : Entry(own, ranked.IndexOf(own) + 1)
                    }
                };
                break;
            case "POST application/user/update":
                if (caller == null) answer = Fail("authorization", 23, "Unauthorized.");
                else if (string.IsNullOrEmpty(username)) answer = Fail("username", 2, "The username field is required.");
                else if (accounts.Any(a => a.username == username && a != caller)) answer = Fail("username", 8, "The username has already been taken.");
                else
                {
                    caller.username = username;
                    answer = new { status = true, data = new { caller.id, caller.username } };
                }
                break;
            case "POST application/leaderboard/5/score":
                if (caller == null || !form.TryGetValue("score", out string score)) answer = Fail("score", caller == null ? 23 : 4, "A score and a session are required.");
                else
                {
                    caller.score = long.Parse(score);
                    answer = new { status = true, data = Entry(caller, 0) };
                }
                break;
            default:
                answer = Fail("url", 18, "Unknown address.");
                break;
        }
        File.WriteAllText(FilePath, JsonConvert.SerializeObject(accounts, Formatting.Indented));
        return JsonConvert.SerializeObject(answer);
    }
}
