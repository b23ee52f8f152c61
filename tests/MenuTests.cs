/*
 * Exercises the main menu through the Play harness: the PersistentProperty counter, the banner and
 * saved balance, daily bonus progression, the sound toggle, the store's select, buy, ad-unlock and
 * billing paths, the links, the rate-us popup and the campaign level list. Saves are seeded by
 * passing JSON to Play, and play.Start() restarts on the same files to show that a value survives
 * a restart. Assertions match the lines the game prints, such as "ad:", "sound:" and "billing:".
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    /// <summary>
    /// Builds a save with DBD set to day and LBC set to yesterday in round-trip "o" format, so the
    /// next start offers the following day's bonus.
    /// </summary>
    static string Yesterday(int day) =>
        "{\"DBD\": " + day + ", \"LBC\": \"" + DateTime.Today.AddDays(-1).ToString("o") + "\"}";

    [Fact]
    public void PersistentPropertyRefusesGoingBelowZeroAndKeepsItsValue()
    {
        using var play = new Play();
        var diamonds = new PersistentProperty("D", 0);
        Assert.True(diamonds.Add(5));
        // 5 + -6 would give -1, so Add returns false and the value stays 5.
        Assert.False(diamonds.Add(-6));
        Assert.Equal(5, diamonds.Value);
        // A new instance on the same key reads 5, so Add already saved the value.
        Assert.Equal(5, new PersistentProperty("D", 0).Value);
    }

    [Fact]
    public void MenuShowsBannerAndSavedDiamonds()
    {
        using var play = new Play("{\"D\": 42}");
        Assert.Contains("ad: banner shown at the bottom", play.Start());
        Assert.Equal("42", play.Text("Canvas/Diamonds"));
    }

    [Fact]
    public void DailyBonusGrantsTheDayOnceADay()
    {
        using var play = new Play();
        Assert.True(play.Active("Canvas/DailyBonus"));
        Assert.True(play.Active("Canvas/DailyBonus/Light/Spotlight/Day1"));
        // AddBalls is 1 before the claim and is still 1 after a same-day restart, so reopening the
        // game grants nothing more.
        Assert.Equal(1, ScoreManager.Instance.AddBalls.Value);
        play.Run("click Canvas/DailyBonus/Claim");
        Assert.False(play.Active("Canvas/DailyBonus/Light"));
        Assert.True(play.Active("Canvas/DailyBonus/Days/Day1"));
        play.Start();
        Assert.False(play.Active("Canvas/DailyBonus"));
        Assert.Equal("Claimed", play.Text("Canvas/DailyBonus/Days/Day1/Reward"));
        Assert.Equal(1, ScoreManager.Instance.AddBalls.Value);
    }

    /// <summary>
    /// The start grants the reward without a click: the key holds amount and DBD advances by one
    /// modulo 7, so claimed 6 gives (6 + 1) % 7 = 0 and the week wraps.
    /// </summary>
    [Theory]
    [InlineData(3, "D", 50)]
    [InlineData(4, "B", 1)]
    [InlineData(6, "D", 100)]
    public void DailyBonusRewardsFollowTheDay(int claimed, string key, int amount)
    {
        using var play = new Play(Yesterday(claimed));
        Assert.True(play.Active("Canvas/DailyBonus/Light/Spotlight/Day" + (claimed + 1)));
        Assert.Equal("Claimed", play.Text("Canvas/DailyBonus/Days/Day" + claimed + "/Reward"));
        Assert.Equal(amount, PlayerPrefs.GetInt(key));
        Assert.Equal((claimed + 1) % 7, PlayerPrefs.GetInt("DBD"));
    }

    [Fact]
    public void SoundToggleMutesAndIsKept()
    {
        using var play = new Play();
        // The first click still prints its sound, then the toggle mutes.
        Assert.Contains("sound: Click", play.Run("click Canvas/Buttons/Sound"));
        Assert.True(play.Active("Canvas/Buttons/Sound/Cross"));
        // While muted, opening and closing the store prints no sound line.
        Assert.DoesNotContain("sound:", play.Run("click Canvas/Buttons/Store", "click Store(Clone)/Balls/Close"));
        // After a restart the cross stays on, so the mute setting is saved.
        play.Start();
        Assert.True(play.Active("Canvas/Buttons/Sound/Cross"));
        Assert.DoesNotContain("sound:", play.Run("click Canvas/Buttons/Help"));
        play.Run("click Canvas/Buttons/Sound");
        Assert.False(play.Active("Canvas/Buttons/Sound/Cross"));
        Assert.Contains("sound: Click", play.Run("click Canvas/Buttons/Help"));
    }

    [Fact]
    public void StoreSelectsBuysAndUnlocksByAd()
    {
        using var play = new Play("{\"D\": 15, \"BS\": \"[true,true,false,false,false,false,false,false,false,false]\"}");
        const string list = "Store(Clone)/Balls/List/";
        // Selecting Ball1 stores SB = 1 and sets only the selected ball's sprite rotating.
        play.Run("click Canvas/Buttons/Store", "click " + list + "Ball1");
        Assert.Equal(1, PlayerPrefs.GetInt("SB"));
        Assert.True(play[list + "Ball1/Ball/Sprite"].GetComponent<RotateEternally>().enabled);
        Assert.False(play[list + "Ball0/Ball/Sprite"].GetComponent<RotateEternally>().enabled);

        // Buying Ball2 takes the balance from 15 to 5 and removes both its lock and its price.
        play.Run("click " + list + "Ball2");
        Assert.Equal("5", play.Text("Canvas/Diamonds"));
        Assert.False(play.Active(list + "Ball2/Lock"));
        Assert.False(play.Active(list + "Ball2/Ball/Price"));

        // With 5 left, Ball3 opens the Insufficient popup, and Back returns to the ball list.
        play.Run("click " + list + "Ball3");
        Assert.True(play.Active("Store(Clone)/Insufficient"));
        play.Run("click Store(Clone)/Insufficient/Back");
        Assert.True(play.Active("Store(Clone)/Balls"));
        play.Run("click " + list + "Ball3");
        Assert.Contains("ad: rewarded video shown", play.Run("click Store(Clone)/Insufficient/WatchAd"));
        Assert.False(play.Active(list + "Ball3/Lock"));
        // The ad unlock sets index 3 of BS to true.
        Assert.Equal("[true,true,true,true,false,false,false,false,false,false]", PlayerPrefs.GetString("BS"));

        // Billing.AnswerPaid starts false, so the purchase is refused and the balance stays 5;
        // once it is true, 500 is added, giving 505. Play.Dispose sets it back to false.
        Assert.Contains("billing: 100 diamonds not paid", play.Run("click Store(Clone)/Balls/Diamonds100"));
        Assert.Equal("5", play.Text("Canvas/Diamonds"));
        Billing.AnswerPaid = true;
        Assert.Contains("billing: 500 diamonds paid", play.Run("click Store(Clone)/Balls/Diamonds500"));
        Assert.Equal("505", play.Text("Canvas/Diamonds"));
        play.Run("click Store(Clone)/Balls/Close");
        Assert.False(play.Active("Store(Clone)"));
    }

    [Fact]
    public void LinksPrintTheirAddress()
    {
        using var play = new Play();
        foreach (string link in new[] { "Terms", "Help", "Rate" })
            Assert.Contains("open url: https://www.studio.example/", play.Run("click Canvas/Buttons/" + link));
    }

    [Fact]
    public void RateUsLightsStarsAndSubmits()
    {
        using var play = new Play();
        // Star4 and then Star2 are clicked, and only the first two stars end blue, so the last
        // click sets the rating.
        play.Run("click Canvas/Buttons/RateUs", "click RateUs(Clone)/Star4", "click RateUs(Clone)/Star2");
        Color[] colors = Array.ConvertAll(play["RateUs(Clone)"].GetComponent<RateUs>().Stars, s => s.color);
        Assert.Equal(new[] { Color.blue, Color.blue, Color.white, Color.white, Color.white }, colors);
        Assert.Contains("1", play.Run("click RateUs(Clone)/Submit"));
        play.Run("click RateUs(Clone)/Cancel");
        Assert.False(play.Active("RateUs(Clone)"));
        // Reopening the popup keeps Star2 blue.
        play.Run("click Canvas/Buttons/RateUs");
        Assert.True(play.Active("RateUs(Clone)"));
        Assert.Equal(Color.blue, play["RateUs(Clone)/Star2"].GetComponent<Image>().color);
    }

    [Fact]
    public void CampaignListShowsLocksAndStarsAndOpensUnlockedLevels()
    {
        // LS unlocks only the first two levels, and LSTARS seeds the star counts read by the
        // assertions below.
        using var play = new Play("{\"LS\": \"[true,true,false]\", \"LSTARS\": \"[0,2]\"}");
        Assert.Contains("ad: banner hidden", play.Run("click Canvas/Buttons/Campaign"));
        Assert.Equal("1", play.Text("Canvas/Levels/Level1/Number"));
        Assert.Equal("2", play.Text("Canvas/Levels/Level2/Number"));
        Assert.True(play.Active("Canvas/Levels/Level3/Lock"));
        Color gold = new Color32(255, 195, 38, 255);
        Assert.Equal(gold, play["Canvas/Levels/Level1/Stars/Star2"].GetComponent<Image>().color);
        Assert.Equal(Color.white, play["Canvas/Levels/Level1/Stars/Star3"].GetComponent<Image>().color);

        // Clicking the locked Level3 stays on the levels scene.
        play.Run("click Canvas/Levels/Level3");
        Assert.NotNull(LevelsSceneManager.Instance);
        Assert.Contains("level_number=2", play.Run("click Canvas/Levels/Level2"));
        Assert.NotNull(GameplaySceneManager.Instance);

        // Pause, main menu, Campaign and Back end on the main menu scene.
        play.Run("click MainCanvas/TopBar/Pause", "click MainCanvas/PausePopup/MainMenu", "click Canvas/Buttons/Campaign", "click Canvas/Back");
        Assert.NotNull(MainMenuSceneManager.Instance);
    }
}
