/*
 * Plays the gameplay scene end to end through the Play harness. Each test opens a level, or
 * endless mode from the menu, with saved preferences built as JSON text. It then feeds command
 * strings to Run and checks the texts, active objects, game state, Time.timeScale and PlayerPrefs
 * that follow. Run returns what was printed meanwhile, so ads, sounds and analytics events are
 * asserted as printed lines. Each Play is disposed by using at the end of its test or block.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GameplayTests
{
    /// <summary>
    /// Read anew on each use, so it follows the current instance after a retry or scene load.
    /// </summary>
    static GameplaySceneManager Game => GameplaySceneManager.Instance;
    const string Bricks = Play.Bricks;
    static Play Level(int n, string extra = "", params string[] output) => Play.Level(n, extra, output);
    /// <summary>
    /// Local y of the bricks' parent. The move-over test expects it to start at 263 and drop 64 per
    /// move: 263 - 64 after one move, 263 - 128 after two.
    /// </summary>
    static float Top => Game.BricksParent.localPosition.y;

    [Fact]
    public void LevelOpensWithItsRowsBallsTutorialAndPowerUps()
    {
        using var play = Level(1, "", "ad: banner shown at the top", "level_started level_number=1");
        // Level 1's first eight bricks, Bricks0 to Bricks7, show these health labels.
        Assert.Equal(new[] { "2", "2", "1", "2", "1", "2", "1", "1" }, Enumerable.Range(0, 8).Select(i => play.Text(Bricks + i + "/Health")));
        // Row 0 sits at world y 2.33 to two decimals; the move-over and endless tests expect new
        // rows to arrive at this height too.
        Assert.Equal(2.33, play[Bricks + "0"].transform.position.y, 2);
        // Level 1 starts with 23 balls; the pickup test expects 24 once its +1 fires.
        Assert.Equal("x23", play["BallCount"].GetComponent<TextMesh>().text);
        Assert.True(play.Active("MainCanvas/Tutorial"));
        Assert.All(Game.Stars, s => Assert.Equal(Color.white, s.color));
        Assert.Equal("0X", play.Text("MainCanvas/BottomBar/PowerUps/Bomb/Count"));
        Assert.Equal("2", play.Text("MainCanvas/BottomBar/PowerUps/Lazer/Cost/Price"));
        Assert.True(play.Active("MainCanvas/BottomBar/PowerUps/Freeze/Cost"));
    }

    [Fact]
    public void AimAndThrow()
    {
        using var play = Level(2);
        // Two taps pass the tutorial; only after them does the game wait for a shot with the
        // tutorial hidden.
        play.Run("down 300 -415", "up 300 -415", "wait 1");
        play.Run("down 100 -500", "up 100 -500", "wait 1");
        Assert.Equal(GameplayStates.WaitingForShoot, Game.State);
        Assert.False(play.Active("MainCanvas/Tutorial"));
        play.Run("down 100 0");
        Vector3 bounce = play["MainCanvas/SecondaryTrajectory"].transform.position;
        // 6.4 is the top edge of this program's camera view (orthographic size 6.4, centred on 0),
        // so the first bounce lands on that edge.
        Assert.Equal((2.52, 6.4), (System.Math.Round(bounce.x, 2), System.Math.Round(bounce.y, 2)));
        play.Run("drag 300 -300");
        bounce = play["MainCanvas/SecondaryTrajectory"].transform.position;
        Assert.Equal((3.6, -2.76), (System.Math.Round(bounce.x, 2), System.Math.Round(bounce.y, 2)));
        play.Run("drag -100 0", "up -100 0", "wait 1");
        Assert.Equal(GameplayStates.Playing, Game.State);
        Assert.True(play.Active("MainCanvas/BottomBar/Magnet"));
        Assert.False(play.Active("MainCanvas/BottomBar/PowerUps"));
        // Precision 1 rounds both sides to one decimal, so any x that rounds to -0.2 passes: the
        // release at -100 0 sends the first ball slightly left.
        Assert.Equal(-0.2f, BallController.Instance.transform.GetChild(0).GetComponent<Rigidbody2D>().velocity.normalized.x, 1);
        // Time still runs at 1 after 3.5 seconds of play and has doubled by 4 seconds, so the
        // speed-up starts between the two.
        play.Run("wait 3.5");
        Assert.Equal(1, Time.timeScale);
        play.Run("wait 0.5");
        Assert.Equal(2, Time.timeScale);
    }

    [Fact]
    public void HitsTakeHealthAndBreakBricksForScoreAndStars()
    {
        using var play = Level(1);
        play.Throw();
        // Brick 0 has health 2: the first hit only lowers its label to 1 and leaves star 0 white,
        // and the second breaks it.
        play.Run("hit " + Bricks + "0/Tile");
        Assert.Equal("1", play.Text(Bricks + "0/Health"));
        Assert.Equal(Color.white, Game.Stars[0].color);
        play.Run("hit " + Bricks + "0/Tile");
        Assert.Empty(Program.Find(Bricks + "0/Tile"));
        // The break scores 10. Its break animation and +10 popup are created under MainCanvas and
        // are gone within a second.
        Assert.Equal("10", play.Text("MainCanvas/TopBar/Score"));
        Assert.NotEmpty(Program.Find("MainCanvas/BreakAnimation(Clone)"));
        Assert.Equal("+10", play.Text("MainCanvas/Score(Clone)"));
        Assert.Equal((Color)Game.StarCollectedColor, Game.Stars[0].color);
        play.Run("wait 1");
        Assert.Empty(Program.Find("MainCanvas/BreakAnimation(Clone)").Concat(Program.Find("MainCanvas/Score(Clone)")));
        // The wildcard hits every remaining brick once, then brick 1 takes a second hit.
        play.Run("hit " + Bricks + "*/Tile", "hit " + Bricks + "1/Tile");
        Assert.Equal((Color)Game.StarCollectedColor, Game.Stars[1].color);
        Assert.Equal(Color.white, Game.Stars[2].color);
    }

    /// <summary>All bricks broken in move 6: the first and third rules hold, half within 5 moves does not.</summary>
    [Fact]
    public void StarsNeedTheirMoves()
    {
        using var play = Level(1);
        // Five moves spent first put the full break in move 6, one past the five-move rule.
        play.Move(5);
        play.Throw();
        play.Run("hit " + Bricks + "*/Tile", "hit " + Bricks + "*/Tile");
        Assert.Equal((Color)Game.StarCollectedColor, Game.Stars[1].color);
        Assert.Equal(Color.white, Game.Stars[2].color);
    }

    [Fact]
    public void MoveOverGathersBallsDropsRowsAndBringsTheNextRow()
    {
        using var play = Level(1);
        play.Throw();
        // One ball reaching the stopper doesn't end the move; Land then returns the state to
        // WaitingForShoot.
        play.Run("enter MainCanvas/Stopper Balls/0");
        Assert.Equal(GameplayStates.Playing, Game.State);
        play.Land();
        Assert.Equal(GameplayStates.WaitingForShoot, Game.State);
        Assert.Equal(263 - 64, Top);
        // After one move, slot Bricks8 holds an AddBalls pickup at the row-0 height of 2.33, and
        // all balls gather at 0, -4.2.
        Assert.Equal("AddBalls(Clone)", play[Bricks + "8"].name);
        Assert.Equal(2.33, play[Bricks + "8"].transform.position.y, 2);
        Assert.True(play.Active("MainCanvas/BottomBar/PowerUps"));
        Assert.All(Program.Find("Balls/*"), b => Assert.Equal(new Vector3(0, -4.2f), b.transform.position));
        play.Move();
        Assert.Equal(263 - 128, Top);
        // The second move brings Bricks9 and Bricks10, each with health 1.
        Assert.Equal(new[] { "1", "1" }, new[] { 9, 10 }.Select(i => play.Text(Bricks + i + "/Health")));
    }

    /// <summary>Level 1 broken within three moves: every brick, the two above the nine among them.</summary>
    [Fact]
    public void WinUnlocksTheNextLevelPaysTheStarsAndContinues()
    {
        using var play = Level(1);
        play.Throw();
        play.Run("hit " + Bricks + "*/Tile", "hit " + Bricks + "*/Tile");
        play.Land();
        play.Move();
        play.Throw();
        play.Run("hit " + Bricks + "*/Tile");
        // The win is reported only once the balls reach the stopper, printing level_compete and an
        // interstitial ad.
        string printed = play.Run("enter MainCanvas/Stopper Balls/*");
        Assert.Contains("level_compete level_number=1", printed);
        Assert.Contains("ad: interstitial shown", printed);
        Assert.Equal("Completed", play.Text("MainCanvas/GameoverPopup/Title"));
        Assert.Equal("Next Level", play.Text("MainCanvas/GameoverPopup/Continue/Label"));
        // The stars are saved under LSTARS and paid as 3 diamonds. Unlocked index 1 is level 2,
        // which Continue then starts.
        Assert.Equal("[0,3]", PlayerPrefs.GetString("LSTARS"));
        Assert.Equal("3", play.Text("MainCanvas/TopBar/Diamonds"));
        Assert.True(SettingsManager.Instance.IsLevelUnlocked(1));
        Assert.Contains("level_started level_number=2", play.Run("click MainCanvas/GameoverPopup/Continue"));
    }

    /// <summary>The fifth win shows a video; after the last level Continue opens the campaign list.</summary>
    [Fact]
    public void FifthWinShowsAVideoAndTheLastLevelLeadsToTheCampaign()
    {
        // The extra JSON sets four wins already counted and B to 2, so the level is cleared with
        // the bomb twice and this becomes the fifth win.
        using var play = Level(3, ", \"games_completed\": 4, \"B\": 2");
        play.Run("click MainCanvas/BottomBar/PowerUps/Bomb", "hit " + Bricks + "*/Tile", "hit " + Bricks + "*/Tile", "hit " + Bricks + "*/Tile", "wait 2");
        play.Move(2);
        string printed = play.Run("click MainCanvas/BottomBar/PowerUps/Bomb");
        Assert.Contains("ad: video shown", printed);
        // The fifth win shows the video and resets games_completed from 4 to 0.
        Assert.Equal(0, PlayerPrefs.GetInt("games_completed"));
        play.Run("click MainCanvas/GameoverPopup/Continue");
        Assert.NotNull(LevelsSceneManager.Instance);
    }

    [Fact]
    public void GameOverAtTheLineThenContinueRemovesThreeRows()
    {
        using var play = Level(2);
        // Four moves without a throw bring level 2's bottom row to the line and end the game.
        play.Move(4);
        Assert.True(play.Active("MainCanvas/GameoverPopup"));
        Assert.Equal("GameOver", play.Text("MainCanvas/GameoverPopup/Title"));
        // Continue plays a rewarded video; the 1.2 second wait lets the three-row removal finish
        // before the checks.
        string printed = play.Run("click MainCanvas/GameoverPopup/Continue", "wait 1.2");
        Assert.Contains("ad: rewarded video shown", printed);
        Assert.False(play.Active("MainCanvas/GameoverPopup"));
        Assert.Equal(GameplayStates.WaitingForShoot, Game.State);
        Assert.Empty(Program.Find(Bricks + "13/Tile"));
        Assert.Empty(Program.Find(Bricks + "10/Tile"));
        // The two lasers in the bottom row fire: the vertical one clears its column above the removed rows too.
        Assert.Contains("sound: Lazer", printed);
        Assert.Empty(Object.FindObjectsOfType<Pickable>());
        // Rounding x * 100 matches the cleared column at world x 2.90 without float error.
        Assert.DoesNotContain(Object.FindObjectsOfType<Brick>(), b => System.Math.Round(b.transform.position.x * 100) == 290);
        Assert.Equal("1", play.Text(Bricks + "1/Health"));
        // After the continue, one more move leaves the bricks parent at the same height and does
        // not end the game again.
        float top = Top;
        play.Move();
        Assert.Equal(top, Top);
        Assert.False(play.Active("MainCanvas/GameoverPopup"));
    }

    /// <summary>Level 1 with the shown bricks broken: the +1 pickup reaches the line first, ends the game unfired, and fires on the continue.</summary>
    [Fact]
    public void APickupAtTheLineEndsTheGameAndFiresOnlyWhenItsRowIsRemoved()
    {
        using var play = Level(1);
        play.Throw();
        play.Run("hit " + Bricks + "*/Tile", "hit " + Bricks + "*/Tile");
        play.Land();
        // Nine more moves carry the +1 pickup down to the line. This ends the game while the ball
        // count is still 23.
        play.Move(9);
        Assert.Equal("GameOver", play.Text("MainCanvas/GameoverPopup/Title"));
        Assert.Single(Object.FindObjectsOfType<Pickable>());
        Assert.Equal(23, BallController.Instance.BallCount);
        play.Run("click MainCanvas/GameoverPopup/Continue", "wait 1.2");
        Assert.Empty(Object.FindObjectsOfType<Pickable>());
        // Removing the pickup's row fires it, taking the count from 23 to 24. With no bricks left,
        // the popup then reads Completed.
        Assert.Equal(24, BallController.Instance.BallCount);
        Assert.Equal("Completed", play.Text("MainCanvas/GameoverPopup/Title"));
    }

    [Fact]
    public void GameOverPayRetryAndMainMenu()
    {
        // Starting with 160 diamonds, paying to remove leaves 10. That is too few for the second
        // removal, which opens the store's Insufficient panel instead.
        using var play = Level(2, ", \"D\": 160");
        play.Move(4);
        play.Run("click MainCanvas/GameoverPopup/PayToRemove", "wait 1.2");
        Assert.Equal("10", play.Text("MainCanvas/TopBar/Diamonds"));
        Assert.Empty(Program.Find(Bricks + "13/Tile"));
        play.Move(4);
        Assert.True(play.Active("MainCanvas/GameoverPopup"));
        play.Run("click MainCanvas/GameoverPopup/PayToRemove");
        Assert.True(play.Active("Store(Clone)/Insufficient"));
        play.Run("click Store(Clone)/Insufficient/Back");
        Assert.Contains("level_started level_number=2", play.Run("click MainCanvas/GameoverPopup/Retry"));
        // Retry restarts level 2 with fresh bricks, so Bricks2 shows health 3 again.
        Assert.Equal("3", play.Text(Bricks + "2/Health"));
        play.Move(4);
        Assert.Contains("return_to_main_menu game_won=False, level_number=2", play.Run("click MainCanvas/GameoverPopup/MainMenu"));
        Assert.NotNull(MainMenuSceneManager.Instance);
    }

    [Fact]
    public void EndlessAddsARandomRowEachMoveUntilTheLine()
    {
        using (var play = new Play("{" + Play.Unlocked + "}"))
        {
            play.Run("click Canvas/Buttons/Endless");
            Assert.False(play.Active("MainCanvas/TopBar/Stars"));
            // Endless hides the stars and opens with 20 bricks of health 5 to 7.
            Assert.Equal(20, Program.Find(Bricks + "*").Count);
            Assert.All(Program.Find(Bricks + "*/Health"), h => Assert.InRange(int.Parse(h.GetComponent<Text>().text), 5, 7));
            play.Move();
            // Skip(20) takes the bricks past the first 20 as the added row: 1 to 10 tiles at y
            // 2.33. Tiles whose first child has no Text are left out of the 6 to 8 health check.
            var added = Program.Find(Bricks + "*").Skip(20).ToList();
            Assert.InRange(added.Count, 1, 10);
            Assert.All(added, t => Assert.Equal(2.33, t.transform.position.y, 2));
            Assert.All(added.Select(t => t.transform.GetChild(0).GetComponent<Text>()).Where(t => t != null), h => Assert.InRange(int.Parse(h.text), 6, 8));
            play.Move(7);
            Assert.Equal("GameOver", play.Text("MainCanvas/GameoverPopup/Title"));
        }
        using (var play = new Play("{" + Play.Unlocked + ", \"D\": 3}"))
        {
            // With 3 diamonds, freeze and then bomb leave no brick, so the next move doesn't end
            // the game.
            play.Run("click Canvas/Buttons/Endless", "click MainCanvas/BottomBar/PowerUps/Freeze", "click MainCanvas/BottomBar/PowerUps/Bomb");
            Assert.Empty(Object.FindObjectsOfType<Brick>());
            play.Move();
            Assert.False(play.Active("MainCanvas/GameoverPopup"));
        }
    }

    [Fact]
    public void PauseStopsTimeAndResumesToTheStateBefore()
    {
        using var play = Level(1);
        play.Throw();
        // Two pause clicks still leave the game paused, and the 6 seconds waited pass at time
        // scale 0.
        play.Run("click MainCanvas/TopBar/Pause", "click MainCanvas/TopBar/Pause", "wait 6");
        Assert.Equal(0, Time.timeScale);
        Assert.True(play.Active("MainCanvas/PausePopup"));
        play.Run("click MainCanvas/PausePopup/Resume");
        Assert.Equal(GameplayStates.Playing, Game.State);
        Assert.False(play.Active("MainCanvas/PausePopup"));
        // The paused seconds don't count toward the speed-up: 2 seconds after resuming, time is
        // still 1, and one more second doubles it.
        play.Run("wait 2");
        Assert.Equal(1, Time.timeScale);
        play.Run("wait 1");
        Assert.Equal(2, Time.timeScale);
        play.Run("click MainCanvas/TopBar/Pause");
        // Retry from the pause popup restarts level 1, waiting for a shot.
        Assert.Contains("level_started level_number=1", play.Run("click MainCanvas/PausePopup/Retry"));
        Assert.Equal(GameplayStates.WaitingForShoot, Game.State);
        play.Run("click MainCanvas/TopBar/Pause", "click MainCanvas/PausePopup/MainMenu");
        Assert.NotNull(MainMenuSceneManager.Instance);
    }
}
