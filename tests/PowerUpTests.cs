/*
 * Plays real levels through Play.Level and checks the bottom-bar power-ups (AddBalls, Bomb, Lazer,
 * Freeze, Magnet) and the in-board pickups, bomb bricks and emoji. AddBalls and Bomb spend a
 * stored charge first, then the D balance, then a rewarded ad from the Insufficient popup; Lazer
 * and Freeze are paid from D or by that ad. Each test seeds these keys in the save and spends them
 * down. Move throws and then lands all balls. Top reads the bricks parent's y, which starts at 263
 * and drops by 64 when the board advances.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PowerUpTests
{
    static GameplaySceneManager Game => GameplaySceneManager.Instance;
    const string Bricks = Play.Bricks, PowerUps = "MainCanvas/BottomBar/PowerUps/";
    static float Top => Game.BricksParent.localPosition.y;
    /// <summary>
    /// True only if every listed slot has no Tile child left.
    /// </summary>
    static bool Broken(params int[] tiles) => tiles.All(i => Program.Find(Bricks + i + "/Tile").Count == 0);
    static bool Interactable(Play play, string name) => play[PowerUps + name].GetComponent<Button>().interactable;

    [Fact]
    public void AddBallsUsesAChargeThenDiamondsThenAnAd()
    {
        // A = 1 and D = 1 fund the charge and diamond rounds, and the third round has to use the
        // ad.
        using var play = Play.Level(2, ", \"A\": 1, \"D\": 1");
        foreach (string how in new[] { "charge", "diamond", "ad" })
        {
            string printed = play.Run("click " + PowerUps + "AddBalls");
            if (how == "ad")
            {
                Assert.True(play.Active("Store(Clone)/Insufficient"));
                printed = play.Run("click Store(Clone)/Insufficient/WatchAd");
                Assert.Contains("ad: rewarded video shown", printed);
            }
            play.Run("wait 5");
            Assert.Equal(52, BallController.Instance.BallCount);
            Assert.Equal("x52", play["BallCount"].GetComponent<TextMesh>().text);
            // The added balls wait gathered at (0, -4.2), within 0.01, and the button stays
            // disabled until the move ends.
            Assert.All(Program.Find("Balls/*"), b => Assert.InRange((b.transform.position - new Vector3(0, -4.2f)).magnitude, 0, 0.01));
            Assert.False(Interactable(play, "AddBalls"));
            play.Move();
            // The extra balls last one move: the count returns to 24 and the button enables again.
            Assert.Equal(24, BallController.Instance.BallCount);
            Assert.True(Interactable(play, "AddBalls"));
        }
        Assert.Equal(0, PlayerPrefs.GetInt("A"));
        Assert.Equal(0, PlayerPrefs.GetInt("D"));
    }

    [Fact]
    public void BombTakesTenFromEveryBrickThenIsBoughtThenComesFromAnAd()
    {
        using var play = Play.Level(3, ", \"B\": 1, \"D\": 1");
        Assert.Contains("sound: Bomb", play.Run("click " + PowerUps + "Bomb"));
        Assert.Equal("blast", Game.BombAnimator.Trigger);
        Assert.Equal("2", play.Text(Bricks + "8/Health"));
        Assert.True(Broken(0, 1, 7, 9, 12, 15));
        Assert.Equal("2", play.Text(Bricks + "11/Health"));
        // After two moves the charge is gone, so the second bomb is bought with the single D,
        // leaving 0.
        play.Move(2);
        play.Run("click " + PowerUps + "Bomb");
        Assert.Equal("0", play.Text("MainCanvas/TopBar/Diamonds"));
        Assert.True(Broken(8, 22, 23));
        Assert.Empty(Object.FindObjectsOfType<Brick>());

        // No bricks are left, and clicking Lazer opens no store popup.
        play.Run("click " + PowerUps + "Lazer");
        Assert.Empty(Program.Find("Store(Clone)"));
        // The trigger is cleared so the next assertion shows that the ad-funded bomb fires on its
        // own.
        Game.BombAnimator.Trigger = null;
        play.Run("click " + PowerUps + "Bomb", "click Store(Clone)/Insufficient/WatchAd");
        Assert.Equal("blast", Game.BombAnimator.Trigger);
        Assert.Equal(0, PlayerPrefs.GetInt("B"));
    }

    [Fact]
    public void LaserClearsThePickedRowForDiamondsOrAnAd()
    {
        using var play = Play.Level(2, ", \"D\": 4");
        play.Run("click " + PowerUps + "Lazer");
        // The laser costs 2 here: D goes from 4 to 2.
        Assert.Equal("2", play.Text("MainCanvas/TopBar/Diamonds"));
        Assert.True(play.Active("MainCanvas/LazerPopup"));
        Assert.Contains("sound: Lazer", play.Run("click " + Bricks + "5"));
        Assert.True(Broken(1, 2, 3, 4, 5));
        // Only the picked brick's row is cleared, and brick buttons are disabled again after
        // firing.
        Assert.False(Broken(6, 11));
        Assert.False(play[Bricks + "6"].GetComponent<Button>().enabled);
        play.Move();
        play.Run("click " + PowerUps + "Lazer", "click " + Bricks + "12");
        Assert.True(Broken(11, 12, 13, 14));
        Assert.Equal("0", play.Text("MainCanvas/TopBar/Diamonds"));

        play.Move();
        // With D at 0 the ad funds the laser and enables brick picking; Bricks 6 and 9 in other
        // rows survive.
        play.Run("click " + PowerUps + "Lazer", "click Store(Clone)/Insufficient/WatchAd");
        Assert.True(play[Bricks + "16"].GetComponent<Button>().enabled);
        play.Run("click " + Bricks + "16");
        Assert.True(Broken(16, 17));
        Assert.False(Broken(6, 9));
    }

    [Fact]
    public void FreezeHoldsTheRowsForThreeMoves()
    {
        using var play = Play.Level(2, ", \"D\": 2");
        int tiles = Program.Find(Bricks + "*").Count;
        Assert.Contains("sound: Freeze", play.Run("click " + PowerUps + "Freeze"));
        Assert.Equal("0", play.Text("MainCanvas/TopBar/Diamonds"));
        // Freeze costs the two D. The button stays disabled while it holds.
        play.Move(2);
        Assert.False(Interactable(play, "Freeze"));
        play.Move();
        // After three moves the board has not moved and the tile count is unchanged.
        Assert.Equal(263, Top);
        Assert.Equal(tiles, Program.Find(Bricks + "*").Count);
        play.Move();
        // The fourth move advances the board once and enables Freeze again.
        Assert.Equal(263 - 64, Top);
        Assert.True(Interactable(play, "Freeze"));

        play.Run("click " + PowerUps + "Freeze", "click Store(Clone)/Insufficient/WatchAd");
        play.Move();
        Assert.Equal(263 - 64, Top);
        Assert.False(Interactable(play, "Freeze"));
    }

    [Fact]
    public void MagnetCallsTheBallsBackOnlyWhileTheyAreOut()
    {
        using var play = Play.Level(1);
        // Calling Magnet before a throw leaves the game waiting to shoot.
        Game.Magnet();
        Assert.Equal(GameplayStates.WaitingForShoot, Game.State);
        play.Throw();
        // After a throw, Magnet returns every ball to (0, -4.2) within 0.5 s, and the board
        // advances once.
        Assert.Contains("sound: Magnet", play.Run("click MainCanvas/BottomBar/Magnet", "wait 0.5"));
        Assert.Equal(GameplayStates.WaitingForShoot, Game.State);
        Assert.Equal(263 - 64, Top);
        Assert.All(Program.Find("Balls/*"), b => Assert.Equal(new Vector3(0, -4.2f), b.transform.position));
    }

    [Fact]
    public void PickupsAddBallsAndFireLasers()
    {
        using (var play = Play.Level(3))
        {
            play.Move();
            play.Throw();
            // Three balls enter pickups on slots 22 and 21, the latter twice; no AddBalls(Clone)
            // is left, and landing gives 27 balls.
            play.Run("enter " + Bricks + "22/Pickup Balls/0", "enter " + Bricks + "21/Pickup Balls/1", "enter " + Bricks + "21/Pickup Balls/2");
            Assert.DoesNotContain(Program.Find(Bricks + "*"), g => g.name == "AddBalls(Clone)");
            play.Land();
            Assert.Equal(27, BallController.Instance.BallCount);
        }
        using (var play = Play.Level(2))
        {
            play.Throw();
            Assert.Contains("sound: Lazer", play.Run("enter " + Bricks + "15/Pickup Balls/0"));
            Assert.Equal(10, Object.FindObjectsOfType<Brick>().Length);
            // Positions are rounded to hundredths; no brick is left at x 2.90 or at y -0.87, so a
            // column and a row went together.
            Assert.DoesNotContain(Object.FindObjectsOfType<Brick>(), b => System.Math.Round(b.transform.position.x * 100) == 290 || System.Math.Round(b.transform.position.y * 100) == -87);
            Assert.Empty(Object.FindObjectsOfType<Pickable>());
        }
    }

    [Fact]
    public void BombBrickBreaksItsNeighboursAndSetsOffTheNextBomb()
    {
        using var play = Play.Level(2);
        play.Throw();
        // One hit leaves health 1; the second breaks the bomb brick, and after 0.2 s the listed
        // bricks remain with no BombBrick and a score of 100.
        play.Run("hit " + Bricks + "7/Tile");
        Assert.Equal("1", play.Text(Bricks + "7/Health"));
        play.Run("hit " + Bricks + "7/Tile", "wait 0.2");
        Assert.Equal(new[] { 105.0, 105, 41, -23, -87, -87 }, Object.FindObjectsOfType<Brick>().Select(b => System.Math.Round(b.transform.position.y * 100)));
        Assert.Empty(Object.FindObjectsOfType<BombBrick>());
        Assert.Equal("100", play.Text("MainCanvas/TopBar/Score"));
    }

    [Fact]
    public void EmojiFallsOntoTheNextBrickOrToTheLineAndWalksOff()
    {
        using var play = Play.Level(2);
        play.Throw();
        play.Run("hit " + Bricks + "1/Tile");
        // While the emoji falls, touch input is refused.
        Assert.Contains("touch is off", play.Run("down 100 0"));
        play.Run("wait 0.5");
        Assert.Equal(-0.23 + 0.6, play[Bricks + "0"].transform.position.y, 2);
        play.Land();
        Assert.Equal(263 - 64, Top);

        play.Throw();
        // Balls land while the second emoji still falls, so the board waits at 263 - 64 until the
        // emoji lands, then advances to 263 - 128.
        play.Run("hit " + Bricks + "11/Tile", "hit " + Bricks + "11/Tile", "enter MainCanvas/Stopper Balls/*");
        Assert.True(Game.WaitingForEmoji);
        Assert.Equal(263 - 64, Top);
        play.Run("wait 1");
        Assert.Equal(263 - 128, Top);
        var emoji = play["MainCanvas/Emoji(Clone)"];
        // The emoji then plays "walk" and moves right until the state returns to WaitingForShoot.
        Assert.Equal("walk", emoji.GetComponent<Animator>().Trigger);
        float x = emoji.transform.position.x;
        play.Run("wait 0.5");
        Assert.True(emoji.transform.position.x > x);
        Assert.Equal(GameplayStates.WaitingForShoot, Game.State);
    }
}
