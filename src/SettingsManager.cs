/*
 * Holds the player's persistent progress in PlayerPrefs: daily bonus counter and date, unlocked
 * levels and balls, the selected ball and stars per level, all loaded in Start. Arrays are saved
 * as JSON and written back in full on each change. The daily bonus cycles through seven reward
 * days. Collection stores the date at midnight, so readiness is decided by calendar day.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

class SettingsManager : Singleton<SettingsManager>
{

    public int CurrentDailyBonusDay { get; private set; }
    public int SelectedBall { get; private set; }
    public bool[] BallsStatus { get; private set; }

    private DateTime LastBonusCollectedDate;
    private bool[] LevelsStatus;
    private static readonly int[] AchievementsAt = new int[5] { 40, 80, 150, 300, 600 };
    private static readonly int[] Rewards = new int[] { 10, 10, 10, 20, 10 };
    public int[] LevelStars;
    private void Start()
    {
        // CurrentDailyBonusDay is still 0 here, so a first run starts the cycle at 0.
        CurrentDailyBonusDay = PlayerPrefs.GetInt("DBD", CurrentDailyBonusDay);
        if (PlayerPrefs.HasKey("LBC"))
        {
            LastBonusCollectedDate = Utils.GetDate("LBC");
        }
        else
        {
            // With no saved date, yesterday at midnight is used, so the bonus is ready on the
            // first launch.
            LastBonusCollectedDate = DateTime.Now;
            LastBonusCollectedDate = new DateTime(LastBonusCollectedDate.Year, LastBonusCollectedDate.Month, LastBonusCollectedDate.Day);
            LastBonusCollectedDate = LastBonusCollectedDate.AddDays(-1);
        }
        if (PlayerPrefs.HasKey("LS"))
        {
            LevelsStatus = JsonConvert.DeserializeObject<bool[]>(PlayerPrefs.GetString("LS"));
        }
        else
        {
            // A fresh save knows 50 levels with only the first unlocked; UnlockLevel grows the
            // array when a higher index is needed.
            LevelsStatus = new bool[50];
            LevelsStatus[0] = true;
        }
        if (PlayerPrefs.HasKey("BS"))
            BallsStatus = JsonConvert.DeserializeObject<bool[]>(PlayerPrefs.GetString("BS"));
        else
        {
            BallsStatus = new bool[10];
            BallsStatus[0] = true;
        }
        SelectedBall = PlayerPrefs.GetInt("SB", 0);
        // Left null when nothing is saved; SetStars creates it on the first nonzero score.
        if (PlayerPrefs.HasKey("LSTARS"))
        {
            LevelStars = JsonConvert.DeserializeObject<int[]>(PlayerPrefs.GetString("LSTARS"));
        }
    }

    public bool IsDailyBonusReady()
    {
        // Today is cut to midnight to match the stored date. A bonus collected at any hour of one
        // day is ready from midnight of the next.
        DateTime now = DateTime.Now;
        now = new DateTime(now.Year, now.Month, now.Day);
        return now > LastBonusCollectedDate;
    }

    public void DailyBonusCollected()
    {
        // Advancing before the switch makes cases 1 to 7 the reward days, and any value of 7 or
        // more wraps to 0. Example: a stored 6 becomes 7, pays 100 diamonds and is saved as 0.
        CurrentDailyBonusDay++;
        switch (CurrentDailyBonusDay)
        {
            case 1: ScoreManager.Instance.AddBalls.Add(1);
                break;
            case 2: ScoreManager.Instance.Bombs.Add(1);
                break;
            case 3: ScoreManager.Instance.Bombs.Add(1);
                ScoreManager.Instance.AddBalls.Add(1);
                break;
            case 4: ScoreManager.Instance.Diamonds.Add(50);
                break;
            case 5: ScoreManager.Instance.Diamonds.Add(50);
                ScoreManager.Instance.Bombs.Add(1);
                break;
            case 6: ScoreManager.Instance.Diamonds.Add(50);
                ScoreManager.Instance.AddBalls.Add(1);
                break;
            case 7: ScoreManager.Instance.Diamonds.Add(100);
                break;
        }
        if (CurrentDailyBonusDay >= 7)
            CurrentDailyBonusDay = 0;
        PlayerPrefs.SetInt("DBD", CurrentDailyBonusDay);
        LastBonusCollectedDate = DateTime.Now;
        LastBonusCollectedDate = new DateTime(LastBonusCollectedDate.Year, LastBonusCollectedDate.Month, LastBonusCollectedDate.Day);
        Utils.SetDate("LBC", LastBonusCollectedDate);
    }

    public bool IsLevelUnlocked(int i)
    {
        // Indices past the array count as locked instead of throwing.
        return (i < LevelsStatus.Length && LevelsStatus[i]);
    }

    public void UnlockBall(int i)
    {
        // Resizing to i + 1 makes index i valid; the whole array is then saved under "BS".
        if (i >= BallsStatus.Length)
            BallsStatus = Utils.Resize(BallsStatus, i + 1);
        BallsStatus[i] = true;
        PlayerPrefs.SetString("BS", JsonConvert.SerializeObject(BallsStatus));
    }

    public void UnlockLevel(int i)
    {
        if (i >= LevelsStatus.Length)
            LevelsStatus = Utils.Resize(LevelsStatus, i + 1);
        LevelsStatus[i] = true;
        PlayerPrefs.SetString("LS", JsonConvert.SerializeObject(LevelsStatus));
    }

    public void SelectBall(int i)
    {
        SelectedBall = i;
        PlayerPrefs.SetInt("SB", SelectedBall);
    }

    /// <summary>
    /// Zero stars never creates or changes an entry. Only improvements are saved, and the
    /// difference is paid in diamonds: going from 1 to 3 stars adds 2.
    /// </summary>
    public void SetStars(int Level, int Stars)
    {
        if (Stars != 0)
        {
            if (LevelStars == null)
            {
                // Sized Level + 1 so that index Level exists; later levels resize it the same way.
                LevelStars = new int[Level + 1];
            }
            else if (Level >= LevelStars.Length)
            {
                LevelStars = Utils.Resize(LevelStars, Level + 1);
            }
            if (LevelStars[Level] < Stars)
            {
                ScoreManager.Instance.Diamonds.Add(Stars - LevelStars[Level]);
                LevelStars[Level] = Stars;
                // The same key that LevelsSceneManager reads when it builds the level grid.
                PlayerPrefs.SetString("LSTARS", JsonConvert.SerializeObject(LevelStars));
            }
        }
    }
}
