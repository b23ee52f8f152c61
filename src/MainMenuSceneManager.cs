/*
 * Drives the main menu. Start restores the mute setting, runs the daily bonus check and binds the
 * diamond counter. A user who is not logged in is registered first, and only then is the name
 * shown and the leaderboard fetched. UpdateLeaderboard merges the top scores with the user's own
 * entry, drops nulls and duplicates, sorts by rank and rebuilds the rows under the header. The
 * daily bonus item is moved under SpotlightParent when the popup opens, and Claim later returns it
 * to the parent saved in CheckDailyBonus.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Vellerel;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MainMenuSceneManager : Singleton<MainMenuSceneManager>
{
    public GameObject DailyBonusPopup;
    public GameObject NoInternet;
    public GameObject Loading;
    public GameObject LoadingOverlay;
    public GameObject MessagePopup;
    public GameObject Light;
    public GameObject MusicCross;
    public Transform[] DailyBonuses;
    public Text DiamondsText;
    public Text ErrorText;
    public Text MessageText;
    public Text[] DailyBonusesTexts;
    public InputField UsernameField;
    public Transform LeaderboardParent;
    public Transform SpotlightParent;
    public Transform OldParent;
    public int OldDailyBonus;
    /// <summary>
    /// Static, so the mute state carries across scenes; Start still reloads it from the "mute"
    /// preference each time the menu opens.
    /// </summary>
    public static bool Mute = false;
    private void Start()
    {
        AdManager.ShowBanner("bottom");
        Mute = Utils.GetBool("mute", false);
        MusicCross.SetActive(Mute);
        AudioListener.volume = Mute ? 0 : 1;
        CheckDailyBonus();
        ScoreManager.Instance.Diamonds.SetText(DiamondsText);
        // The name field and the leaderboard need an account, so for a new user both wait in the
        // success callback of the registration.
        if (!ApiHandler.user.IsLoggedIn())
            RegisterUser(
                () =>
                {
                    UsernameField.text = ApiHandler.user.Username;
                    StartCoroutine(
                        ApiHandler.GetLeaderboard(
                            UpdateLeaderboard,
                            (e) =>
                            {
                                // Any failure hides the spinner and the board and shows the
                                // no-internet panel; the error value itself is not inspected.
                                Loading.SetActive(false);
                                LeaderboardParent.gameObject.SetActive(false);
                                NoInternet.SetActive(true);
                                ErrorText.text = "COULD NOT RETRIEVE LEADERBOARD. CHECK YOUR INTERNET CONNECTION.";
                            }
                        )
                    );
                }
            );
        else
        {
            GetLeaderboard();
            UsernameField.text = ApiHandler.user.Username;
        }
    }

    /// <summary>
    /// Same request and failure handling as inside Start's registration callback; UpdateLeaderboard
    /// also passes it as the callback after setting a score, which makes a second fetch.
    /// </summary>
    private void GetLeaderboard()
    {
        StartCoroutine(
            ApiHandler.GetLeaderboard(
                UpdateLeaderboard,
                (e) =>
                {
                    Loading.SetActive(false);
                    LeaderboardParent.gameObject.SetActive(false);
                    NoInternet.SetActive(true);
                    ErrorText.text = "COULD NOT RETRIEVE LEADERBOARD. CHECK YOUR INTERNET CONNECTION.";
                }
            )
        );
    }

    /// <summary>
    /// Builds a name from "user" plus a number from 10000 to 99998 (Next's upper bound is
    /// exclusive) and a 9-digit number from SecureNext as the third argument, then runs Register as
    /// a coroutine that is handed OnSuccess.
    /// </summary>
    private void RegisterUser(Action OnSuccess)
    {
        StartCoroutine(
            ApiHandler.Register(
                "user" + SharedReferences.SysRandom.Next(10000, 99999),
                null,
                SecureNext(100000000, 999999999).ToString(),
                OnSuccess
            )
        );
    }

    /// <summary>
    /// Reads four bytes from the cryptographic generator as an unsigned 32-bit value and folds it
    /// into range by modulo, giving min to max - 1. For (100000000, 999999999) the span is
    /// 899999999, so results run from 100000000 to 999999998. max must exceed min, because equal
    /// bounds divide by zero.
    /// </summary>
    private static int SecureNext(int min, int max)
    {
        byte[] bytes = new byte[4];
        using (var rng = new RNGCryptoServiceProvider())
            rng.GetBytes(bytes);
        return min + (int)(BitConverter.ToUInt32(bytes, 0) % (uint)(max - min));
    }

    public void Campaign()
    {
        SceneChanger.Campaign();
    }

    public void Endless()
    {
        SceneChanger.Gameplay();
    }

    private void CheckDailyBonus()
    {
        // Slots before the counter are already collected. This runs before DailyBonusCollected
        // advances the counter, so today's slot keeps its label.
        for (int i = 0; i < SettingsManager.Instance.CurrentDailyBonusDay; i++)
            DailyBonusesTexts[i].text = "Claimed";
        if (!SettingsManager.Instance.IsDailyBonusReady())
            return;
        DailyBonusPopup.SetActive(true);
        // The counter before the increment is the slot awarded today. With CurrentDailyBonusDay 2,
        // slots 0 and 1 read Claimed, slot 2 is spotlighted and the counter moves to 3.
        OldDailyBonus = SettingsManager.Instance.CurrentDailyBonusDay;
        // Remembered so Claim can put the item back; Claim depends on this having run first in the
        // same scene.
        OldParent = DailyBonuses[OldDailyBonus].parent;
        DailyBonuses[OldDailyBonus].SetParent(SpotlightParent);
        Light.SetActive(true);
        // The light's first child is placed on the item's world position so the highlight sits on
        // it.
        Light.transform.GetChild(0).position = DailyBonuses[OldDailyBonus].position;
        // Rewards are granted here, when the popup opens, not when Claim is pressed.
        SettingsManager.Instance.DailyBonusCollected();
    }

    public void Claim()
    {
        Light.SetActive(false);
        DailyBonuses[OldDailyBonus].SetParent(OldParent);
    }

    public void Store()
    {
        StoreManager.Show();
    }

    public void Terms()
    {
        Application.OpenURL("https://www.studio.example/");
    }

    public void Help()
    {
        Application.OpenURL("https://www.studio.example/");
    }

    public void Rate()
    {
        Application.OpenURL("https://www.studio.example/");
    }

    /// <summary>
    /// With no own entry in the reply, a zero score is posted under key 3 and GetLeaderboard is
    /// passed as the follow-up, so the board is requested again once the score is set.
    /// </summary>
    public void UpdateLeaderboard(LeaderboardRank board)
    {
        if (board.me == null)
        {
            ApiHandler.user.SetScore(3, 0, GetLeaderboard);
        }
        else
        {
            Loading.SetActive(false);
            LeaderboardParent.gameObject.SetActive(true);
            NoInternet.SetActive(false);
            // The top scores and the user's own entry go into one list. Nulls are then removed,
            // and of several entries with the user's id only the first is kept.
            var SortedRank = new List<Score>();
            SortedRank.AddRange(board.board.scores);
            SortedRank.Add(board.me);
            int myScores = 0;
            for (int i = 0; i < SortedRank.Count; i++)
            {
                if (SortedRank[i] == null)
                {
                    // Stepping i back after RemoveAt re-checks the element that slid into this
                    // index; without it that element would be skipped.
                    SortedRank.RemoveAt(i);
                    i--;
                }
                else if (SortedRank[i].app_user_id == ApiHandler.user.ID)
                {
                    myScores++;
                    if (myScores > 1)
                    {
                        SortedRank.RemoveAt(i);
                        i--;
                    }
                }
            }
            // Without any entry for the user, a local one is appended with rank one past the list
            // size (10 entries give rank 11) and the score stored under key 3, or 0.
            if (myScores == 0)
            {
                // The nested appuser initializer sets username on the appuser object the new Score
                // already holds; it does not create one.
                SortedRank.Add(
                    new Score()
                    {
                        rank = SortedRank.Count + 1,
                        score = ApiHandler.user.score.ContainsKey(3) ? ApiHandler.user.score[3] : 0,
                        appuser =
                        {
                            username = ApiHandler.user.Username
                        }
                    }
                    );
            }
            // Ordering is by rank only, and List.Sort is not stable, so entries with equal ranks
            // may come out in any order.
            SortedRank.Sort(
                (x, y) => x.rank.CompareTo(y.rank)
            );
            // The first child, the header row, stays; the older rows after it are removed.
            Utils.DestroyChildren(1, LeaderboardParent.gameObject);

            for (int i = 0; i < SortedRank.Count; i++)
            {
                // Each new row shows rank, name and score in children 0, 1 and 2, after the header
                // kept at index 0.
                Transform newScore = Instantiate(SharedReferences.Instance.Prefab_LeaderboardEntry, LeaderboardParent, false).transform;
                newScore.GetChild(0).GetComponent<Text>().text = SortedRank[i].rank.ToString();
                newScore.GetChild(1).GetComponent<Text>().text = SortedRank[i].appuser.username;
                newScore.GetChild(2).GetComponent<Text>().text = SortedRank[i].score.ToString();

                // The user's own row is tinted gold and shows the local username, so a rename
                // appears here even before the board data carries it.
                if (SortedRank[i].app_user_id == ApiHandler.user.ID)
                {
                    newScore.GetChild(1).GetComponent<Text>().color = new Color32(255, 195, 38, 255);
                    newScore.GetChild(1).GetComponent<Text>().text = ApiHandler.user.Username;
                }
            }
        }
    }

    private void ShowMessage(string Message)
    {
        MessagePopup.SetActive(true);
        MessageText.text = Message;
    }

    public void UpdateUsername()
    {
        // Rejects text that is blank after trimming or shorter than 6 characters, such as "abc";
        // no request is sent in that case.
        if (string.IsNullOrEmpty(UsernameField.text.Trim()) || UsernameField.text.Length < 6)
        {
            ShowMessage("Please enter a valid username. Min length: 6.");
        }
        else
        {
            // The overlay stays up until one of the two callbacks hides it.
            LoadingOverlay.SetActive(true);
            StartCoroutine(
                ApiHandler.UpdateUsername(
                    UsernameField.text,
                    () =>
                    {
                        LoadingOverlay.SetActive(false);
                        ShowMessage("Username successfully changed.");
                        // Redraws from the board cached in ApiHandler; the user's own row takes
                        // the new local name.
                        UpdateLeaderboard(ApiHandler.AppLeaderboard);
                    },
                    (e) =>
                    {
                        LoadingOverlay.SetActive(false);
                        // Only two error codes get their own message; every other code falls to
                        // the generic text.
                        switch (e)
                        {
                            case ErrorCode.USERNAME_EXISTS:
                                ShowMessage("Username already exists.");
                                break;
                            case ErrorCode.NETWORK_PROBLEM:
                                ShowMessage("Could not connect. Please check your internet connection.");
                                break;
                            default:
                                ShowMessage("An unkown error occured. Please check your internet connection.");
                                break;
                        }
                    }
                )
            );
        }
    }

    public void ToggleSounds()
    {
        // Flipping the static flag, storing it under "mute" and setting the global listener volume
        // to 0 or 1 keep all three in step; the cross icon is visible while muted.
        Mute = !Mute;
        Utils.SetBool("mute", Mute);
        MusicCross.SetActive(Mute);
        AudioListener.volume = Mute ? 0 : 1;
    }

    public void PlayClick()
    {
        AudioManager.PlayClick();
    }
}
