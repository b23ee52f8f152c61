/*
 * Runs one play session of a ball-throwing brick game. It builds the brick grid from a numbered
 * level or, in endless mode, from random rows, turns press, drag and release into an aiming
 * preview and a throw, and gathers the returning balls. Stopper, emoji and game-over trigger
 * callbacks update shared counters (BallsCollected, EmojisMoving, BrokenBricks, TotalBricks).
 * OnMoveOver reads those counters to end a move: it resets the balls, drops the grid one row
 * unless a freeze charge is pending, spawns the next row and checks for a win. ChangeState records
 * the state, broadcasts it and refreshes the power-up buttons, whose handlers spend stock or
 * diamonds or fall back to the store's ad offer.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.Analytics;

public class GameplaySceneManager : Singleton<GameplaySceneManager>
{

    /// <summary>
    /// Balls that have come back to rest during the current move. Throw sets it to 0 and
    /// OnStopperTriggered counts it up, and OnMoveOver does nothing until it reaches the
    /// controller's BallCount. Between moves it is set to the full ball total so that check passes.
    /// </summary>
    public int BallsCollected;
    /// <summary>
    /// Set when OnMoveOver has to wait because emojis are still moving. EmojiStopped runs
    /// OnMoveOver again when the last one stops and this flag is set.
    /// </summary>
    public bool WaitingForEmoji;
    /// <summary>
    /// Width of one grid cell in BricksParent's local units, set by Populate or
    /// GenerateRandomLines. The row drop in MoveBricksDown and the height of the game-over collider
    /// in _RemoveLinesAndContinue are both measured in it.
    /// </summary>
    public float TileSize;
    public Text DiamondsText;
    public Text ContinueText, ShowAdText, GameOverText;
    public Text ScoreText;
    public Image[] Stars;
    public Animator BombAnimator;
    public Button MagnetButton;
    public Button BombButton, FreezeButton, AddBallsButton, LazerButton;
    public Color32 StarCollectedColor;
    public Transform BricksParent, ProxyBricksParent;
    public Transform BombTransform, LazerTransform, FreezeTransform, AddBallsTransform;
    public LayerMask WallMask, BrickMask;
    public GameObject PrimaryTrajectory, SecondaryTrajectory, PausePopup, GameoverPopup, Option1Popup;
    public GameObject ContinueObject, GameOverObject, StarsParent, MainCanvas;
    public GameObject LazerPopup;
    public GameObject ButtonsParent, BallEffect, Tutorial;

    /// <summary>
    /// OldState is written only by Pause and read by Resume, so that resuming returns to the state
    /// the game was in before pausing.
    /// </summary>
    public GameplayStates State, OldState;

    /// <summary>
    /// GameoverCollider is grown for one physics step in _RemoveLinesAndContinue so that it catches
    /// the bottom rows of bricks that are to be cleared.
    /// </summary>
    public BoxCollider2D BottomCollider, GameoverCollider;
    public RectTransform BottomBar, StarsProgressBar;
    public RectTransform MovableParent;
    bool MovedDown = false;
    public Transform AddBallsTargetPosition;
    /// <summary>
    /// Persistent count of won levels stored under "games_completed". GameOver adds one per win and
    /// tries a video ad once it reaches 5.
    /// </summary>
    PersistentProperty Completed;
    //private
    #region PrivateVariables
    int CurrentBalls = 22;
    /// <summary>
    /// Number of upcoming row advances that skip the drop. Freeze sets it to 3, continuing after a
    /// game over adds one, and OnMoveOver uses one up per advance. While it is above zero the
    /// freeze button stays disabled.
    /// </summary>
    int FreezeTimes = 0;
    /// <summary>
    /// Indices into the cost tables below. Each purchase moves the index up by one, but it is
    /// clamped to the last entry.
    /// </summary>
    int AddBallsPurchased = 0, BombsPurchased = 0;
    /// <summary>
    /// Each table has a single entry, so the clamped index stays 0 and every purchase costs 1
    /// diamond.
    /// </summary>
    static int[] AddBallCosts = new int[] {1}, BombCosts = new int[] {1};
    /// <summary>
    /// Compared with TotalBricks for the win: outside endless mode the level is won once the two
    /// are equal.
    /// </summary>
    int BrokenBricks;
    /// <summary>
    /// In a level this counts every Block, triangle and Bomb cell in the whole grid, including rows
    /// not yet spawned. In endless mode it grows as random rows are made.
    /// </summary>
    int TotalBricks;
    int TotalEmojis;
    /// <summary>
    /// Throws made so far; Throw increments it. The star limits and the endless difficulty ramp
    /// read it, and LastGeneratedAt is compared against it.
    /// </summary>
    int MoveCount =0;
    int CollectedStars;
    /// <summary>
    /// One flag per star, so each star is granted at most once. CollectedStars counts the flags
    /// that are set.
    /// </summary>
    bool[] StarsCollected = new bool[3];
    int GameOverTimes;
    int Score;
    /// <summary>
    /// Emojis that are currently moving. Touch input stays off while it is above zero.
    /// </summary>
    int EmojisMoving;
    /// <summary>
    /// Extra balls earned during a move. OnMoveOver adds them to the ball total at the end of the
    /// move and clears this.
    /// </summary>
    int AddBallsPermanent = 0;
    /// <summary>
    /// Value of MoveCount when rows last advanced. It stops OnMoveOver from dropping the grid twice
    /// for the same throw.
    /// </summary>
    int LastGeneratedAt = 0;
    /// <summary>
    /// Rows dropped so far. Populate uses it to choose which level row to spawn next.
    /// </summary>
    int DropCount = 0;
    bool Endless;
    bool CurrentWon;
    bool AddBallsUsed;
    /// <summary>
    /// Set when a press begins outside WaitingForShoot, so the matching release does not throw.
    /// </summary>
    bool IgnoreMouseDown;

    Level CurrentLevel;
    /// <summary>
    /// CurrentPositions and Balls are parallel lists: index i in one belongs to index i in the
    /// other, so entries must be added and removed in pairs.
    /// </summary>
    List<Vector3> CurrentPositions = new List<Vector3>();
    List<Transform> Balls = new List<Transform>();
    /// <summary>
    /// Objects that entered the game-over trigger. _RemoveLinesAndContinue clears them one by one.
    /// </summary>
    List<GameObject> TouchingBricks = new List<GameObject>();
    /// <summary>
    /// Emojis still on the grid. The emoji callbacks ignore any emoji not in this list.
    /// </summary>
    List<Emoji> Emojis = new List<Emoji>();

    /// <summary>
    /// Gather point for returning balls and origin of the aim, in world space and in the ball
    /// controller's local space.
    /// </summary>
    Vector3 TargetBallPosition, TargetBallLocalPosition;
    static readonly Vector3 MovableTopPosition = Vector3.zero, MovableBottomPosition = new Vector3(0, -161);
    /// <summary>
    /// Routine holds the running MoveBalls coroutine and is null otherwise, so at most one is
    /// started. TimeRoutine holds the speed-up timer.
    /// </summary>
    Coroutine Routine, TimeRoutine;

    DateTime StartTime;
    Rect r = new Rect(0, 0, 0, 0);
    #endregion
    /// <summary>
    /// Seconds after a throw before Timer doubles the game speed.
    /// </summary>
    public int SpeedAfter = 5;
    public StateChangeEvent OnStateChanged = new StateChangeEvent();
    public float ColorDifference = 0.03f;
    public Color32 EndColor = new Color32(0xff, 0xaa, 0x13, 0xff);
    public Color32 StartColor = new Color32(0xf9, 0xcd, 0x16, 0xff);
    private void Start()
    {
        // StartTime feeds the time_taken value that MainMenu reports.
        StartTime = DateTime.Now;
        Completed = new PersistentProperty("games_completed", 0);
        Time.timeScale = 1;
        AdManager.ShowBanner("top");
        ScoreText.text = "0";

        ScoreManager.Instance.Diamonds.SetText(DiamondsText);

        // Scene data that carries a "level" key starts a numbered level. Without it, the session
        // runs in endless mode.
        if (SceneChanger.GetData() != null && SceneChanger.GetData().ContainsKey("level"))
        {
            // The stored value is one less than the level number. For example, data level 4 loads
            // Level.GetLevel(5).
            CurrentLevel = Level.GetLevel((int)SceneChanger.GetData()["level"] + 1);
            
            Analytics.CustomEvent("level_started", new Dictionary<string, object>() { { "level_number", CurrentLevel.LevelNumber } });
            if (CurrentLevel.LevelNumber == 1)
            {
                ShowTutorial();
            }
            // CurrentBalls starts at 22 in the field and is set here to 22 plus the level number,
            // capped at 43. Level 5 gives 27 balls; level 30 would give 52 and is capped to 43.
            CurrentBalls = 22 + CurrentLevel.LevelNumber;
            if (CurrentBalls > 43)
                CurrentBalls = 43;

            BallController.Instance.SetBalls(CurrentBalls, false);
            BallsCollected = CurrentBalls;

            Populate();
        }
        else
        {

            // Endless mode starts with 22 balls and two random rows, and hides the star bar
            // because stars are only awarded in levels.
            BallController.Instance.SetBalls(22, false);
            BallsCollected = 22;
            Endless = true;

            GenerateRandomLines(2);
            StarsParent.SetActive(false);


        }

        // The first child of the ball controller is where balls wait before the first throw. Its
        // position becomes the aim origin and gather point until OnStopperTriggered moves it.
        TargetBallLocalPosition = BallController.Instance.transform.GetChild(0).localPosition;
        TargetBallPosition = BallController.Instance.transform.position;

        ChangeState(GameplayStates.WaitingForShoot);
        // Bombs and add-balls show their price from the cost tables. Lasers and freezes show a
        // fixed price of 2, matching what ActivateLazer and Freeze charge.
        SetSuperPower(BombTransform, ScoreManager.Instance.Bombs, BombCosts[BombsPurchased]);
        SetSuperPower(LazerTransform, ScoreManager.Instance.Lazers,2);
        SetSuperPower(FreezeTransform, ScoreManager.Instance.Freezes,2);
        SetSuperPower(AddBallsTransform, ScoreManager.Instance.AddBalls, AddBallCosts[AddBallsPurchased]);

        
        UpdateStars();

        // BallEffect marks the waiting ball. Throw hides it and OnMoveOver moves it back under the
        // ball again.
        BallEffect.transform.position = BallController.Instance.transform.GetChild(0).position;
        BallEffect.SetActive(true);
    }
    void ShowTutorial()
    {
        Tutorial.SetActive(true);
    }
    void HideTutorial()
    {
        Tutorial.SetActive(false);
    }
    /// <summary>
    /// Child 3 of the power-up transform shows the owned count with an "X" prefix. The cost text is
    /// reached through GetChild(4, 1). Only the count shows when stock is above zero; only the cost
    /// shows otherwise.
    /// </summary>
    void SetSuperPower(Transform t, PersistentProperty p, int Cost = 0)
    {
        p.SetText(t.GetChild(3).GetComponent<Text>(), "X");
        t.GetChild(4, 1).GetComponent<Text>().text = Cost.ToString();
        if (p.Value > 0)
        {
            Utils.SetActive(true, t.GetChild(3).gameObject);
            Utils.SetActive(false, t.GetChild(4).gameObject);
        }
        else
        {
            Utils.SetActive(false, t.GetChild(3).gameObject);
            Utils.SetActive(true, t.GetChild(4).gameObject);
        }
    }
    void Populate()
    {

        float Gap = 4;

        // Cell width is the parent width minus eight gaps, divided by the column count. For
        // example, width 700 with 10 columns gives (700 - 32) / 10 = 66.8, so halfTile is 33.4.
        TileSize = (BricksParent.GetComponent<RectTransform>().rect.width - (Gap * 8)) / (CurrentLevel.Cells.GetLength(1));


        float halfTile = TileSize / 2;

        float HeightEmpty = BricksParent.parent.GetComponent<RectTransform>().rect.height - 565;

        float blockHeight = TileSize + Gap;

        float Stopper = 199;

        // Vertical start of the grid: half the parent height minus 366, less whatever part of
        // (height - 565) does not fill a whole row plus gap. For height 1600 with blockHeight
        // 70.8: 800 - 366 - (1035 mod 70.8 = 43.8) = 390.2.
        float heightMinusBottomCollder = BricksParent.parent.GetComponent<RectTransform>().rect.height / 2 - 366 - HeightEmpty % blockHeight;

        // MoveCount is 0 only for the call from Start, before any throw, so this branch builds the
        // first view. Later calls come from MoveBricksDown and add one row.
        if (MoveCount == 0)
        {
            // BricksParent is sized for nine rows; the proxy parent for eight.
            BricksParent.GetComponent<RectTransform>().sizeDelta = new Vector2(BricksParent.GetComponent<RectTransform>().sizeDelta.x, TileSize * 9 + Gap * 8);
            BricksParent.localPosition = new Vector2(0, heightMinusBottomCollder);

            ProxyBricksParent.GetComponent<RectTransform>().sizeDelta = new Vector2(BricksParent.GetComponent<RectTransform>().sizeDelta.x, TileSize * 8 + Gap * 8);
            ProxyBricksParent.localPosition = new Vector2(0, heightMinusBottomCollder);
            float Width = BricksParent.GetComponent<RectTransform>().rect.width / 2;
            float Height = 0;

            // The bottom nine rows of Cells are shown first: k walks grid rows and k2 counts
            // screen rows from the top. With 20 grid rows, k runs 11 to 19 while k2 runs 0 to 8.
            int k = CurrentLevel.Cells.GetLength(0) - 9;
            for (int k2 = 0; k < CurrentLevel.Cells.GetLength(0); k++, k2++)
            {
                for (int j = 0; j < CurrentLevel.Cells.GetLength(1); j++)
                {
                    if (CurrentLevel.Cells[k, j] != TileType.Empty)
                    {
                        GameObject g;
                        // Pickups and emojis have no health; only the collider child is scaled to
                        // the tile. Each cell is centred at j * (Gap + TileSize) + halfTile -
                        // Width across and the matching k2 offset down, with rows growing downward
                        // from the top edge.
                        if (CurrentLevel.Cells[k, j] == TileType.LazerH || CurrentLevel.Cells[k, j] == TileType.LazerV || CurrentLevel.Cells[k, j] == TileType.AddBalls || CurrentLevel.Cells[k, j] == TileType.Emoji)
                        {
                            g = Instantiate(SharedReferences.Prefab_Bricks[(int)CurrentLevel.Cells[k, j]], BricksParent, false);
                            g.GetComponent<RectTransform>().sizeDelta = new Vector2(TileSize, TileSize);
                            g.GetComponentInChildren<BoxCollider2D>().transform.localScale = new Vector3(TileSize, TileSize, 1);

                            g.transform.localPosition = new Vector3((j * Gap) + (j * TileSize) + halfTile - Width, -((k2 * Gap) + (k2 * TileSize) + halfTile) + Height);

                            if (CurrentLevel.Cells[k, j] == TileType.Emoji)
                            {
                                Emojis.Add(g.GetComponent<Emoji>());
                            }
                        }
                        else if (CurrentLevel.Cells[k, j] == TileType.Bomb)
                        {
                            g = Instantiate(SharedReferences.Prefab_Bricks[(int)CurrentLevel.Cells[k, j]], BricksParent, false);
                            g.GetComponent<RectTransform>().sizeDelta = new Vector2(TileSize, TileSize);
                            g.GetComponentInChildren<BoxCollider2D>().transform.localScale = new Vector3(TileSize, TileSize, 1);

                            g.transform.localPosition = new Vector3((j * Gap) + (j * TileSize) + halfTile - Width, -((k2 * Gap) + (k2 * TileSize) + halfTile) + Height);
                            g.GetComponentInChildren<BombBrick>().SpriteParent.localScale = new Vector3(TileSize, TileSize, 1);

                            g.GetComponentInChildren<BombBrick>().SetHealth(CurrentLevel.Healths[k, j]);

                        }
                        else
                        {
                            // Every other brick scales child 1 to the tile and takes its health
                            // from Healths.
                            g = Instantiate(SharedReferences.Prefab_Bricks[(int)CurrentLevel.Cells[k, j]], BricksParent, false);
                            g.GetComponent<RectTransform>().sizeDelta = new Vector2(TileSize, TileSize);

                            g.transform.localPosition = new Vector3((j * Gap) + (j * TileSize) + halfTile - Width, -((k2 * Gap) + (k2 * TileSize) + halfTile) + Height);
                            g.transform.GetChild(1).localScale = new Vector3(TileSize, TileSize, 1);

                            g.GetComponentInChildren<Brick>().SetHealth(CurrentLevel.Healths[k, j]);

                        }
                    }
                }
            }
                // This count covers every row of Cells, not just the nine on screen, so a level is
                // won only after the rows still to come are spawned and broken too. Emojis are
                // counted apart and never add to TotalBricks.
                for (int i = 0; i < CurrentLevel.Cells.GetLength(0); i++)
                {
                    for (int j = 0; j < CurrentLevel.Cells.GetLength(1); j++)
                    {
                        switch (CurrentLevel.Cells[i, j])
                        {
                            case TileType.Block:
                            case TileType.Triangle1:
                            case TileType.Triangle2:
                            case TileType.Triangle3:
                            case TileType.Triangle4:
                            case TileType.Bomb:
                                TotalBricks++;
                                break;

                            case TileType.Emoji:
                                TotalEmojis++;
                                break;
                        }
                    }
                }
        }
        else
        {
            // Each drop brings in the next grid row above the nine first shown. The row is
            // placed at the top of the proxy parent and then reparented, so it lands at the top of
            // BricksParent, which has already moved down one row. Once the grid runs out, nothing
            // more is spawned.
            int k2 = CurrentLevel.Cells.GetLength(0) - 9 - DropCount;
            if (k2 >= CurrentLevel.Cells.GetLength(0) || k2 < 0)
                return;

            float Width = BricksParent.GetComponent<RectTransform>().rect.width / 2;
            float Height = 0;

            for (int j = 0; j < CurrentLevel.Cells.GetLength(1); j++)
            {
                if (CurrentLevel.Cells[k2, j] != TileType.Empty)
                {
                    GameObject g;
                    if (CurrentLevel.Cells[k2, j] == TileType.LazerH || CurrentLevel.Cells[k2, j] == TileType.LazerV || CurrentLevel.Cells[k2, j] == TileType.AddBalls || CurrentLevel.Cells[k2, j] == TileType.Emoji)
                    {
                        g = Instantiate(SharedReferences.Prefab_Bricks[(int)CurrentLevel.Cells[k2, j]], ProxyBricksParent, false);
                        g.GetComponent<RectTransform>().sizeDelta = new Vector2(TileSize, TileSize);
                        g.GetComponentInChildren<BoxCollider2D>().transform.localScale = new Vector3(TileSize, TileSize, 1);
                        // -halfTile puts the new row in the top slot of the proxy parent.
                        g.transform.localPosition = new Vector3((j * Gap) + (j * TileSize) + halfTile - Width, -halfTile + Height);
                        if (CurrentLevel.Cells[k2, j] == TileType.Emoji)
                        {
                            Emojis.Add(g.GetComponent<Emoji>());
                        }
                        // SetParent with one argument keeps the world position, so the brick stays
                        // where the proxy placed it while becoming a child of the moving grid.
                        g.transform.SetParent(BricksParent);
                    }
                    else if (CurrentLevel.Cells[k2, j] == TileType.Bomb)
                    {
                        g = Instantiate(SharedReferences.Prefab_Bricks[(int)CurrentLevel.Cells[k2, j]], ProxyBricksParent, false);
                        g.GetComponent<RectTransform>().sizeDelta = new Vector2(TileSize, TileSize);
                        g.GetComponentInChildren<BoxCollider2D>().transform.localScale = new Vector3(TileSize, TileSize, 1);

                        g.transform.localPosition = new Vector3((j * Gap) + (j * TileSize) + halfTile - Width, -halfTile + Height);
                        g.GetComponentInChildren<BombBrick>().SpriteParent.localScale = new Vector3(TileSize, TileSize, 1);

                        g.GetComponentInChildren<BombBrick>().SetHealth(CurrentLevel.Healths[k2, j]);
                        g.transform.SetParent(BricksParent);

                    }
                    else
                    {
                        g = Instantiate(SharedReferences.Prefab_Bricks[(int)CurrentLevel.Cells[k2, j]], ProxyBricksParent, false);
                        g.GetComponent<RectTransform>().sizeDelta = new Vector2(TileSize, TileSize);
                        g.transform.localPosition = new Vector3((j * Gap) + (j * TileSize) + halfTile - Width, -halfTile + Height);
                        g.transform.GetChild(1).localScale = new Vector3(TileSize, TileSize, 1);
                        g.GetComponentInChildren<Brick>().SetHealth(CurrentLevel.Healths[k2, j]);
                        g.transform.SetParent(BricksParent);
                    }
                }
            }

        }
    }
    void GenerateRandomLines(int Lines)
    {
        float Gap = 4;

        // Endless rows always have 10 columns.
        TileSize = (BricksParent.GetComponent<RectTransform>().rect.width - (Gap * 8)) / 10;
        float halfTile = TileSize / 2;

        float HeightEmpty = BricksParent.parent.GetComponent<RectTransform>().rect.height - 565;

        float blockHeight = TileSize + Gap;

        float Stopper = 199;

        float heightMinusBottomCollder = BricksParent.parent.GetComponent<RectTransform>().rect.height / 2 - 366 - HeightEmpty % blockHeight;

        // Only the first call sizes and places BricksParent. The proxy is reset to the starting
        // offset on every call, so later rows land at the top of the grid after it has moved down.
        if (MoveCount == 0)
        {
            BricksParent.GetComponent<RectTransform>().sizeDelta = new Vector2(BricksParent.GetComponent<RectTransform>().sizeDelta.x, TileSize * 8 + Gap * 8);
            BricksParent.localPosition = new Vector2(0, heightMinusBottomCollder);
        }
        ProxyBricksParent.GetComponent<RectTransform>().sizeDelta = new Vector2(BricksParent.GetComponent<RectTransform>().sizeDelta.x, TileSize * 8 + Gap * 8);
        ProxyBricksParent.localPosition = new Vector2(0, heightMinusBottomCollder);

        float Width = BricksParent.GetComponent<RectTransform>().rect.width / 2;
        float Height = 0;
        int MaxValue = Utils.GetMaxValue<TileType>();

        // Difficulty rises with MoveCount. The chance to keep an empty, pickup or bomb cell is 2%
        // per move, capped at 20%. Health is drawn from Next(HealthMin, HealthMax), whose upper
        // bound is exclusive. At move 3 that is 6% and health 8 to 10.
        int PercentageMax = MoveCount * 2;
        if (PercentageMax > 20)
        {
            PercentageMax = 20;
        }
        int HealthMax = 8 + MoveCount;
        if (HealthMax > 100)
        {
            HealthMax = 100;
        }

        int HealthMin = 5 + MoveCount;
        if (HealthMin > 30)
        {
            HealthMin = 30;
        }

        for (int i = 0; i < Lines; i++)
        {
            for (int j = 0; j < 10; j++)
            {
                // Next(0, MaxValue) can never return MaxValue itself.
                TileType t = (TileType)SharedReferences.SysRandom.Next(0, MaxValue);
                // An empty, pickup or bomb roll survives only with PercentageMax percent chance;
                // otherwise it is rerolled. At move 0 the chance is 0, so every cell of the first
                // two rows becomes a brick.
                while ((t == TileType.Empty || t == TileType.AddBalls || t == TileType.LazerH || t == TileType.LazerV || t == TileType.Bomb) && SharedReferences.SysRandom.Next(0, 100) >= PercentageMax)
                {
                    t = (TileType)SharedReferences.SysRandom.Next(0, MaxValue);
                }
                if (t != TileType.Empty)
                {
                    GameObject g;

                    // Pickups in random rows are not counted in TotalBricks.
                    if (t == TileType.LazerH || t == TileType.LazerV || t == TileType.AddBalls)
                    {

                        g = Instantiate(SharedReferences.Prefab_Bricks[(int)t], ProxyBricksParent, false);
                        g.GetComponent<RectTransform>().sizeDelta = new Vector2(TileSize, TileSize);

                        g.transform.localPosition = new Vector3((j * Gap) + (j * TileSize) + halfTile - Width, -((i * Gap) + (i * TileSize) + halfTile) + Height);
                        g.GetComponentInChildren<BoxCollider2D>().transform.localScale = new Vector3(TileSize, TileSize, 1);

                        g.transform.SetParent(BricksParent);
                    }
                    else if (t == TileType.Bomb)
                    {
                        g = Instantiate(SharedReferences.Prefab_Bricks[(int)t], ProxyBricksParent, false);
                        g.GetComponent<RectTransform>().sizeDelta = new Vector2(TileSize, TileSize);

                        g.transform.localPosition = new Vector3((j * Gap) + (j * TileSize) + halfTile - Width, -((i * Gap) + (i * TileSize) + halfTile) + Height);
                        g.GetComponentInChildren<BoxCollider2D>().transform.localScale = new Vector3(TileSize, TileSize, 1);
                        g.GetComponentInChildren<BombBrick>().SpriteParent.localScale = new Vector3(TileSize, TileSize, 1);

                        g.GetComponentInChildren<BombBrick>().SetHealth(SharedReferences.SysRandom.Next(HealthMin,HealthMax));
                        g.transform.SetParent(BricksParent);
                        TotalBricks++;
                    }
                    else
                    {
                        // Random rows never contain emojis: an emoji roll becomes a plain block.
                        if (t == TileType.Emoji)
                        {
                            t = TileType.Block;
                        }
                        TotalBricks++;
                        g = Instantiate(SharedReferences.Prefab_Bricks[(int)t], ProxyBricksParent, false);
                        g.GetComponent<RectTransform>().sizeDelta = new Vector2(TileSize, TileSize);

                        // Row i is placed i rows down from the proxy's top edge, so the two rows
                        // made at start fill the top two slots.
                        g.transform.localPosition = new Vector3((j * Gap) + (j * TileSize) + halfTile - Width, -((i * Gap) + (i * TileSize) + halfTile) + Height);
                        g.transform.GetChild(1).localScale = new Vector3(TileSize, TileSize, 1);
                        g.GetComponentInChildren<Brick>().SetHealth(SharedReferences.SysRandom.Next(HealthMin,HealthMax));
                        g.transform.SetParent(BricksParent);

                    }
                }
            }
        }
    }
    void SetAngle(Vector3 PassThrough)
    {
        // The preview starts at the gather point and is turned so its forward axis points at the
        // touch.
        PrimaryTrajectory.transform.position = TargetBallPosition;

        PrimaryTrajectory.transform.LookAt(PassThrough);


        // After LookAt, an upward aim gives an x angle between 270 (straight up) and 360. The
        // preview shows only for aims from 270 to 353, that is at least 7 degrees above
        // horizontal. OnMouseUp uses the same band to decide whether to throw.
        if (PrimaryTrajectory.transform.rotation.eulerAngles.x > 353 || PrimaryTrajectory.transform.rotation.eulerAngles.x < 270)
        {
            PrimaryTrajectory.SetActive(false);
            SecondaryTrajectory.SetActive(false);
        }
        else
        {
            // A y angle of exactly 0 is replaced by the fixed rotation (-90, 90, 0).
            if (PrimaryTrajectory.transform.rotation.eulerAngles.y == 0)
                PrimaryTrajectory.transform.rotation = Quaternion.Euler(-90, 90, 0);

            PrimaryTrajectory.SetActive(true);

            // The bounce preview comes from a 15-unit ray along the aim that hits only the wall
            // layer.
            RaycastHit2D WallHit = Physics2D.Raycast(TargetBallPosition, PassThrough - TargetBallPosition, 15, WallMask);
            SecondaryTrajectory.SetActive(true);

            SecondaryTrajectory.transform.position = WallHit.point;
            // The incoming direction is mirrored about the wall normal to get the bounce
            // direction.
            Vector3 v = Vector3.Reflect(WallHit.point - new Vector2(TargetBallPosition.x, TargetBallPosition.y), WallHit.normal).normalized;
            SecondaryTrajectory.transform.rotation = Quaternion.FromToRotation(WallHit.normal, v);
            // A side wall has a normal with x of plus or minus 1, and the z angle is shifted by
            // minus or plus 90 degrees; any other wall adds 180. A normal of (1, 0) subtracts 90.
            if (WallHit.normal.x != 0)
            {
                SecondaryTrajectory.transform.rotation = Quaternion.Euler(0, 0, SecondaryTrajectory.transform.rotation.eulerAngles.z + (WallHit.normal.x) * (-90));
            }
            else
            {
                SecondaryTrajectory.transform.rotation = Quaternion.Euler(0, 0, SecondaryTrajectory.transform.rotation.eulerAngles.z + 180);
            }
        }
    }
    void MoveBricksDown()
    {
        DropCount++;
        // One drop is TileSize plus the 4-unit gap, the same spacing Populate uses between rows.
        BricksParent.localPosition = new Vector3(BricksParent.localPosition.x, BricksParent.localPosition.y - TileSize - 4, BricksParent.localPosition.z);
        // Toggling the game-over trigger object off and on makes the physics engine send trigger
        // enter events again for bricks that are now overlapping it after the move.
        GameOverObject.SetActive(false);
        GameOverObject.SetActive(true);

        // DropCount is raised before Populate runs, which is what makes Populate pick the next
        // grid row.
        if (Endless)
        {
            GenerateRandomLines(1);
        }
        else
        {
            Populate();
        }
    }
    void UpdateButtons()
    {
        // While balls are in flight only the magnet is shown; between throws the power-up group is
        // shown instead.
        if (State == GameplayStates.Playing)
        {
            MagnetButton.gameObject.SetActive(true);
            ButtonsParent.SetActive(false);
            MagnetButton.interactable = true;
        }
        else if (State == GameplayStates.WaitingForShoot)
        {
            MagnetButton.gameObject.SetActive(false);
            ButtonsParent.SetActive(true);
            // A freeze can only be bought when no charges are pending, and add-balls works once
            // per turn until OnMoveOver clears AddBallsUsed.
            FreezeButton.interactable = FreezeTimes == 0;
            BombButton.interactable = LazerButton.interactable = true;
            AddBallsButton.interactable = AddBallsUsed == false;
        }
        else
        {
            // In every other state all buttons are disabled, but which ones are visible is left
            // unchanged.
            BombButton.interactable = LazerButton.interactable = FreezeButton.interactable = MagnetButton.interactable =  AddBallsButton.interactable = false;
        }
    }
    void UpdateStars()
    {
        // Star 1 comes with the first broken brick.
        if(StarsCollected[0] == false && BrokenBricks>=1)
        {
            StarsCollected[0] = true;
            CollectedStars++;
        }
        // Star 2 needs half the bricks, by integer halving, within 5 moves. With 15 bricks,
        // TotalBricks >> 1 is 7.
        if(StarsCollected[1] == false && MoveCount <= 5 && BrokenBricks>=(TotalBricks>>1))
        {
            StarsCollected[1] = true;
            CollectedStars++;
        }
        // Star 3 needs every brick within 7 moves. Once a flag is set the star stays, even after
        // the move limit passes.
        if (StarsCollected[2] == false && MoveCount <= 7 && BrokenBricks==TotalBricks )
        {
            StarsCollected[2] = true;
            CollectedStars++;
        }
        // Stars are coloured by count from the left, not by which condition was met.
        for (int i = 0; i < CollectedStars; i++)
        {
            Stars[i].color = StarCollectedColor;
        }

    }
    #region Over
    void RemoveLinesAndContinue(int Lines)
    {
        // The popups are hidden right away; the clearing itself runs over several frames in the
        // coroutine.
        StartCoroutine(_RemoveLinesAndContinue(Lines));
        GameoverPopup.SetActive(false);
        Option1Popup.SetActive(false);
    }
    IEnumerator _RemoveLinesAndContinue(int Lines)
    {
        // The trigger grows to Lines - 1 tiles plus half a tile, and the offset of half its height
        // keeps the bottom edge fixed while it grows upward. With 3 lines and TileSize 66.8, the
        // height is 167 and the offset 83.5.
        GameoverCollider.size = new Vector2(5000, TileSize * (Lines - 1) + TileSize / 2);
        GameoverCollider.offset = new Vector2(0, GameoverCollider.size.y / 2);
        // Waiting one physics step lets the bigger trigger report the bricks it now overlaps,
        // through GameoverTriggered, into TouchingBricks before it shrinks back.
        yield return new WaitForFixedUpdate();
        GameoverCollider.size = new Vector2(5000, TileSize / 2);
        GameoverCollider.offset = new Vector2(0, GameoverCollider.size.y / 2);
        {
            // With the state already Over, contacts during this clean-up are only recorded and do
            // not reopen the game-over popup.
            ChangeState(GameplayStates.Over);
            // Each entry is ended according to the component it has: Brick and BombBrick die, and
            // Pickable is triggered. An exception is swallowed so the loop still removes the entry
            // and goes on.
            while (TouchingBricks.Count != 0)
            {
                try
                {
                    if (TouchingBricks[0].GetComponent<Brick>() != null)
                    {
                        TouchingBricks[0].GetComponent<Brick>().Die();
                    }
                    else if(TouchingBricks[0].GetComponent<BombBrick>() != null)
                    {
                        TouchingBricks[0].GetComponent<BombBrick>().Die();
                    }
                    else if (TouchingBricks[0].GetComponent<Pickable>() != null)
                    {
                        TouchingBricks[0].GetComponent<Pickable>().Trigger();
                    }
                }
                catch (Exception) { }
                TouchingBricks.RemoveAt(0);
            }
            yield return new WaitForSeconds(1);

            // The extra freeze charge skips the next row drop, giving the player a turn with the
            // cleared space.
            FreezeTimes++;
            // OnMoveOver returns the game to WaitingForShoot, provided no emoji is moving and the
            // ball count check passes.
            OnMoveOver();
        }
    }
    #endregion
    IEnumerator Timer()
    {
        // WaitForSeconds runs on scaled time. TimeRoutine is cleared once the speed-up has
        // happened.
        yield return new WaitForSeconds(SpeedAfter);
        Time.timeScale = 2;
        TimeRoutine = null;
    }
    IEnumerator MoveBalls()
    {
        while (Balls.Count != 0)
        {
            for (int i = 0; i < Balls.Count; i++)
            {
                // Entries whose ball was destroyed are dropped from both lists. i-- keeps the loop
                // from skipping the entry that moves into slot i.
                if (Balls[i] == null)
                {
                    CurrentPositions.RemoveAt(i);
                    Balls.RemoveAt(i);
                    i--;
                    continue;
                }
                // Each ball moves toward the gather point at 15 local units per second, scaled by
                // the game speed. A ball that arrives is removed from both lists.
                Vector3 v = Vector3.MoveTowards(CurrentPositions[i], TargetBallLocalPosition, Time.deltaTime * 15);
                CurrentPositions[i] = v;
                Balls[i].localPosition = v;

                if (v == TargetBallLocalPosition)
                {
                    CurrentPositions.RemoveAt(i);
                    Balls.RemoveAt(i);
                    i--;
                }
            }
            yield return null;
        }

        // Clearing Routine lets OnStopperTriggered start a new glide on the next throw.
        Routine = null;

        // If the move already ended, OnMoveOver runs once more now that every ball has arrived.
        // The LastGeneratedAt check stops it from dropping rows a second time.
        if (State == GameplayStates.WaitingForShoot)
        {
            OnMoveOver();
        }
    }

    public void GameoverTriggered(Collider2D coll)
    {
        // Every contact is recorded, even when the game is already over, so
        // _RemoveLinesAndContinue can clear it.
        TouchingBricks.Add(coll.gameObject);
        if (State != GameplayStates.Over)
        {
            GameOver(false);
        }
    }

    public void GameOver(bool Won)
    {
        ChangeState(GameplayStates.Over);

        CurrentWon = Won;

        GameoverPopup.SetActive(true);
        // An endless game that is won only logs the event; the popup stays open with the texts
        // unchanged.
        if (Won)
        {
            if (Endless)
            {
                Analytics.CustomEvent("level_compete", new Dictionary<string, object>() { { "level_number", "0" } });
                return;
            }

            Analytics.CustomEvent("level_compete", new Dictionary<string, object>() { { "level_number", CurrentLevel.LevelNumber } });
            Completed.Add(1);
            // From the fifth completed level on, a video is tried: if ShowVideo returns true the
            // counter drops by 5, otherwise a static ad is shown. Below five, a static ad is shown
            // every time.
            if (Completed.Value >= 5)
            {
                if (!AdManager.ShowVideo())
                {
                    AdManager.ShowStatic();
                }
                else
                {
                    Completed.Add(-5);
                }
            }
            else
            {
                AdManager.ShowStatic();
            }
            GameOverText.text = "Completed";
            SettingsManager.Instance.UnlockLevel(CurrentLevel.LevelNumber);
            ContinueText.text = "Next Level";
            ContinueObject.SetActive(true);

            SettingsManager.Instance.SetStars(CurrentLevel.LevelNumber, CollectedStars);
        }
        else
        {
            // After a loss, the Continue button leads to Continue(), which offers a reward ad that
            // clears three rows.
            GameOverTimes++;
            GameOverText.text = "GameOver";
            ContinueText.text = "Continue";
        }
    }
    public void Throw(Vector3 Towards)
    {
        // The speed goes back to normal before the timer starts again for this throw.
        Time.timeScale = 1;
        MoveCount++;
        ChangeState(GameplayStates.Shooting);
        // The count restarts at 0 so OnMoveOver waits until every thrown ball has come back.
        BallsCollected = 0;
        BallController.Instance.Throw(Vector3.Normalize(Towards));

        TimeRoutine = StartCoroutine(Timer());

        BallEffect.SetActive(false);
    }
    public void OnStopperTriggered(GameObject Ball)
    {
        Ball.GetComponent<Rigidbody2D>().velocity = Vector3.zero;
        BallsCollected++;
        // The first ball to stop sets the new gather point. Its local y is forced to 0 so the
        // balls line up on the base.
        if (BallsCollected == 1)
        {
            TargetBallLocalPosition = Ball.transform.localPosition;
            TargetBallPosition = Ball.transform.position;
            TargetBallLocalPosition.y = 0;
        }
        else if (BallsCollected == BallController.Instance.BallCount)
        {
            // With 3 balls, the third arrival calls OnMoveOver before its own glide is queued;
            // MoveBalls still finishes moving it afterwards.
            OnMoveOver();
        }

        Balls.Add(Ball.transform);
        CurrentPositions.Add(Ball.transform.localPosition);

        // Only one MoveBalls coroutine runs at a time; later balls join its lists.
        if (Routine == null)
        {
            Routine = StartCoroutine(MoveBalls());
        }
    }
    public void OnMouseDown(Vector3 PassThrough)
    {
        // Any press hides the tutorial, even one that is then ignored.
        HideTutorial();
        if (State != GameplayStates.WaitingForShoot)
        {
            // A press during flight, pause or game over is flagged, so its release does not throw
            // once the state changes.
            IgnoreMouseDown = true;
            return;
        }
        // The aim is recomputed from the waiting ball every time, because OnStopperTriggered may
        // have moved it.
        TargetBallPosition = BallController.Instance.transform.GetChild(0).position;
        IgnoreMouseDown = false;
        PrimaryTrajectory.SetActive(true);

        PrimaryTrajectory.transform.position = TargetBallPosition;
        SetAngle(PassThrough);
    }
    public void OnMouseUp(Vector3 PassThrough)
    {
        PrimaryTrajectory.SetActive(false);
        SecondaryTrajectory.SetActive(false);
        // Both previews are hidden first, so they go away even when the release does not throw.
        if (State != GameplayStates.WaitingForShoot || IgnoreMouseDown)
            return;
        // A release outside the aiming band shown by SetAngle throws nothing, and the player can
        // aim again.
        if (PrimaryTrajectory.transform.rotation.eulerAngles.x <= 353 && PrimaryTrajectory.transform.rotation.eulerAngles.x > 270)
        {
            Throw(PassThrough - TargetBallPosition);
        }
    }
    public void OnMouseDrag(Vector3 PassThrough)
    {
        if (State != GameplayStates.WaitingForShoot)
            return;
        // Dragging while waiting clears the ignore flag, so a press that began during flight can
        // still throw if the state becomes WaitingForShoot before release.
        IgnoreMouseDown = false;
        TargetBallPosition = BallController.Instance.transform.GetChild(0).position;
        SetAngle(PassThrough);

    }

    public void ChangeState(GameplayStates NewState)
    {
        // State is set before the event fires, so listeners and UpdateButtons both see the new
        // state.
        State = NewState;
        OnStateChanged.Invoke(NewState);
        UpdateButtons();
    }
    public void OnMoveOver()
    {

        // A move cannot end while emojis move; EmojiStopped or OnEmojiTriggered calls this again
        // when they stop.
        if (EmojisMoving > 0)
        {
            WaitingForEmoji = true;
            return;
        }
        // Returning early here leaves everything unchanged until the last ball arrives.
        if (BallsCollected < BallController.Instance.BallCount)
            return;

        BallEffect.transform.position = BallController.Instance.transform.GetChild(0).position;
        BallEffect.SetActive(true);

        // The per-turn add-balls use is reset, and any add-balls extra from this turn is dropped
        // by the SetBalls call below.
        AddBallsUsed = false;
        WaitingForEmoji = false;
        ChangeState(GameplayStates.WaitingForShoot);
        // Earned balls become permanent: 27 balls plus 2 earned makes 29 for every later throw.
        CurrentBalls += AddBallsPermanent;
        AddBallsPermanent = 0;

        BallController.Instance.SetBalls(CurrentBalls, false);
        BallsCollected = CurrentBalls;

        // Rows advance at most once per throw, even if this method runs several times for the same
        // move. A pending freeze charge skips the drop, and with it the new row.
        if (LastGeneratedAt < MoveCount)
        {
            // Each pending freeze charge cancels one drop and the new row that would come with it.
            if (FreezeTimes > 0)
            {
                FreezeTimes--;
            }
            else
            {
                MoveBricksDown();
            }
            if (Endless)
            {
                // TotalBricks only grows in endless mode, so this loop runs only while no brick
                // has been counted yet, adding rows until one has.
                while (TotalBricks == 0)
                {
                    GenerateRandomLines(1);
                }
            }
            LastGeneratedAt = MoveCount;
        }

        // The speed-up timer is stopped and the speed reset, so the next throw starts at normal
        // speed.
        if (TimeRoutine != null)
        {
            StopCoroutine(TimeRoutine);
        }
        Time.timeScale = 1;

        // Bricks broken in flight win only here, at the end of the move, after the balls are back.
        if (BrokenBricks == TotalBricks && Endless == false)
        {
            GameOver(true);
        }

    }
    public void OnBrickDestroyed(GameObject go)
    {
        // Each broken brick can earn a star and is worth 10 points.
        BrokenBricks++;
        UpdateStars();
        // Every tracked emoji is asked to re-check through CheckGround, as the broken brick may
        // have been next to it.
        foreach(var e in Emojis)
        {
            e.CheckGround();
        }

        
        // A score popup is spawned on the canvas at the broken brick's position.
        Instantiate(SharedReferences.Instance.Prefab_Score, MainCanvas.transform, false).transform.position = go.transform.position;
        Score += 10;
        ScoreText.text = Score.ToString();
        // A brick broken between throws, such as by a laser, bomb or row clearing, can win right
        // away.
        if (BrokenBricks == TotalBricks && State == GameplayStates.WaitingForShoot && Endless == false)
        {
            GameOver(true);
        }
    }
    #region Button Events
    public void Pause()
    {
        // A second Pause is ignored, so OldState is not overwritten with Pause.
        if (State == GameplayStates.Pause)
            return;
        OldState = State;
        ChangeState(GameplayStates.Pause);
        // Time scale 0 stops physics and the scaled-time coroutines until Resume sets it back to
        // 1.
        Time.timeScale = 0;
        PausePopup.SetActive(true);
    }
    public void Resume()
    {
        ChangeState(OldState);
        Time.timeScale = 1;
        PausePopup.SetActive(false);
    }
    public void Continue()
    {
        // After a win, the level number is passed as "level" and Start adds one. Finishing level 5
        // passes 5 and loads level 6; with no next level, the campaign screen opens.
        if (CurrentWon)
        {
            if (Level.GetLevel(CurrentLevel.LevelNumber + 1) != null)
                SceneChanger.Gameplay(new Dictionary<object, object>() { { "level", CurrentLevel.LevelNumber } });
            else
                SceneChanger.Campaign();
        }
        else
        {
            // After a loss, finishing the reward ad clears three rows and play goes on.
            AdManager.ShowReward(() => { RemoveLinesAndContinue(3); });
        }
    }
    public void MainMenu()
    {
        // A static ad is shown only when leaving after a loss.
        if (CurrentWon == false)
        {
            AdManager.ShowStatic();
        }
        SceneChanger.MainMenu();

        // In endless mode CurrentLevel is null, so the level is reported as 0.
        Analytics.CustomEvent("return_to_main_menu", new Dictionary<string, object>() { { "game_won", CurrentWon },{ "level_number", CurrentLevel != null ? CurrentLevel.LevelNumber : 0 }, { "time_taken", DateTime.Now- StartTime } });
    }
    public void Retry()
    {
        if (CurrentWon == false)
        {
            AdManager.ShowStatic();
        }
        // The same scene data is passed again, so the same level, or endless mode, restarts.
        SceneChanger.Gameplay(SceneChanger.GetData());

        
    }
    public void ShowAd()
    {
    }
    public void PayToRemove()
    {

        // A continue costs 150 diamonds. If Add(-150) returns false, the store opens with an ad
        // offer that clears the rows instead.
        if (ScoreManager.Instance.Diamonds.Add(-150))
        {
            RemoveLinesAndContinue(3);
        }
        else
        {
            StoreManager.Show();
            StoreManager.Instance.ShowAdOffer(() => { StoreManager.Hide();  RemoveLinesAndContinue(3); });
        }
    }
    public void AddBallsPermanently()
    {
        // The ball is added to the total only at the next OnMoveOver.
        AddBallsPermanent += 1;
    }

    public void EmojiMoving(Emoji e)
    {
        // Only emojis still in Emojis are counted, and touch input is off while any of them move.
        if (Emojis.Contains(e))
        {
            EmojisMoving++;
            BaseTouchHandler.Instance.enabled = false;
        }
    }
    public void EmojiStopped(Emoji e)
    {
        if (Emojis.Contains(e))
        {
            EmojisMoving--;
            // When the last emoji stops, touch comes back, and a move end that was put off is
            // finished.
            if (EmojisMoving == 0)
            {
                BaseTouchHandler.Instance.enabled = true;
                if (WaitingForEmoji)
                {
                    OnMoveOver();
                }
            }
        }
    }
    public void OnEmojiTriggered(Emoji e)
    {
        if (Emojis.Contains(e))
        {
            // A triggered emoji leaves the tracking list and the emoji count, and its mover count
            // is taken back.
            Emojis.Remove(e);
            TotalEmojis--;
            // Reparenting to the canvas keeps its world position, so later drops of BricksParent
            // no longer move it.
            e.transform.SetParent(MainCanvas.transform, true);
            e.RestartRoutine();
            EmojisMoving--;
            if (EmojisMoving == 0)
            {
                BaseTouchHandler.Instance.enabled = true;
                OnMoveOver();
            }
        }
    }

    public void AddBalls()
    {

        // Using one from stock adds 28 balls for this throw only. CurrentBalls is unchanged, so
        // the next OnMoveOver goes back to the normal total. With 27 balls that is 55 for this
        // turn.
        if (ScoreManager.Instance.AddBalls.Add(-1))
        {
            BallController.Instance.SetBalls(CurrentBalls + 28, true);
            BallsCollected = CurrentBalls + 28;
            AddBallsButton.interactable = false;
            AddBallsUsed = true;
        }
        else
        {
            // Buying with diamonds adds one to stock and then calls this method again, which then
            // takes the stock path.
            if (ScoreManager.Instance.Diamonds.Add(-AddBallCosts[AddBallsPurchased]))
            {
                AddBallsPurchased++;
                if (AddBallsPurchased >= AddBallCosts.Length)
                    AddBallsPurchased = AddBallCosts.Length - 1;
                ScoreManager.Instance.AddBalls.Add(1);
                AddBalls();
            }
            else
            {
                // With too few diamonds the store opens in the Store state. Closing it returns to
                // WaitingForShoot, while finishing the ad grants one and uses it.
                StoreManager.Show(()=> { ChangeState(GameplayStates.WaitingForShoot); });
                ChangeState(GameplayStates.Store);
                StoreManager.Instance.ShowAdOffer(() =>
                {
                    StoreManager.Hide();
                    AddBallsPurchased++;
                    if (AddBallsPurchased >= AddBallCosts.Length)
                        AddBallsPurchased = AddBallCosts.Length - 1;
                    ScoreManager.Instance.AddBalls.Add(1);
                    AddBalls();
                });
            }
        }
        // The label is refreshed last, after stock and purchase index may have changed.
        SetSuperPower(AddBallsTransform, ScoreManager.Instance.AddBalls, AddBallCosts[AddBallsPurchased]);
    }

    public void Lazer(Transform t, PickableType LazerType = PickableType.LazerH)
    {
        // Touch input was switched off by ActivateLazer while a tile was being picked; firing
        // turns it back on.
        BaseTouchHandler.Instance.enabled = true;
        AudioManager.PlayLazer();

        GameObject LazerAnimation = Instantiate(SharedReferences.Instance.Prefab_LazerAnimation, MainCanvas.transform, false);
        LazerAnimation.transform.position = t.position;

        if (LazerType == PickableType.LazerV)
        {
            LazerAnimation.transform.rotation = Quaternion.Euler(0, 0, 90);
        }

        // The tile images and buttons that ActivateLazer turned on are turned off again.
        int ChildCount = BricksParent.childCount;
        for (int i = 0; i < ChildCount; i++)
        {
            Image TileImage;
            if ((TileImage = BricksParent.GetChild(i).GetComponent<Image>()) != null)
                TileImage.enabled = false;
            Button TileButton;
            if ((TileButton = BricksParent.GetChild(i).GetComponent<Button>()) != null)
                TileButton.enabled = false;
        }

        // A horizontal laser casts two 3000-unit rays, right and left, on the brick layer; a
        // vertical one casts up and down. Each hit is checked for Brick, then Pickable, then
        // BombBrick.
        if (LazerType == PickableType.LazerH)
        {
            RaycastHit2D[] Hits = Physics2D.RaycastAll(t.position, Vector2.right, 3000, BrickMask);
            if (Hits != null)
            {
                for (int i = 0; i < Hits.Length; i++)
                {
                    Brick b;
                    Pickable p;
                    if ((b = Hits[i].transform.GetComponent<Brick>()) != null)
                    {
                        b.Die();
                    }
                    else if ((p = Hits[i].transform.GetComponent<Pickable>()) != null)
                    {
                        if (p.Type == PickableType.LazerH || p.Type == PickableType.LazerV)
                        {
                            // A laser pickup in the path fires its own laser through Trigger, so
                            // lasers can chain.
                            p.Trigger();
                        }
                    }else if(Hits[i].transform.GetComponent<BombBrick>() != null)
                    {
                        Hits[i].transform.GetComponent<BombBrick>().Die();
                    }
                }
            }

             // On the leftward ray, laser pickups are removed with Destroy(p.parent) instead of
             // being triggered.
             Hits = Physics2D.RaycastAll(t.position, Vector2.left, 3000, BrickMask);
            if (Hits != null)
            {
                for (int i = 0; i < Hits.Length; i++)
                {
                    Brick b;
                    Pickable p;
                    if ((b = Hits[i].transform.GetComponent<Brick>()) != null)
                    {
                        b.Die();
                    }
                    else if ((p = Hits[i].transform.GetComponent<Pickable>()) != null)
                    {
                        if (p.Type == PickableType.LazerH || p.Type == PickableType.LazerV)
                        {
                            Destroy(p.parent);
                        }
                    }else if (Hits[i].transform.GetComponent<BombBrick>() != null)
                    {
                        Hits[i].transform.GetComponent<BombBrick>().Die();
                    }
                }
            }
        }
        else
        {
            RaycastHit2D[] Hits = Physics2D.RaycastAll(t.position, Vector2.up, 3000, BrickMask);
            if (Hits != null)
            {
                for (int i = 0; i < Hits.Length; i++)
                {
                    Brick b;
                    Pickable p;
                    if ((b = Hits[i].transform.GetComponent<Brick>()) != null)
                    {
                        b.Die();
                    }
                    else if ((p = Hits[i].transform.GetComponent<Pickable>()) != null)
                    {
                        if (p.Type == PickableType.LazerH || p.Type == PickableType.LazerV)
                        {
                            p.Trigger();
                        }
                    }
                    else if(Hits[i].transform.GetComponent<BombBrick>() != null)
                    {
                        Hits[i].transform.GetComponent<BombBrick>().Die();
                    }
                }
            }
            
            Hits = Physics2D.RaycastAll(t.position, Vector2.down, 3000, BrickMask);
            if (Hits != null)
            {
                for (int i = 0; i < Hits.Length; i++)
                {
                    Brick b;
                    Pickable p;
                    if ((b = Hits[i].transform.GetComponent<Brick>()) != null)
                    {
                        b.Die();
                    }
                    else if ((p = Hits[i].transform.GetComponent<Pickable>()) != null)
                    {
                        if (p.Type == PickableType.LazerH || p.Type == PickableType.LazerV)
                        {
                            p.Trigger();
                        }
                    }
                    else if(Hits[i].transform.GetComponent<BombBrick>() != null)
                    {
                        Hits[i].transform.GetComponent<BombBrick>().Die();
                    }
                }
            }
        }
    }

    public void ActivateLazer()
    {
        // Nothing happens when no Brick objects exist.
        if (FindObjectsOfType<Brick>().Length <= 0)
            return;
        // The laser costs 2 diamonds, paid before a tile is picked. Every grid child with a Button
        // becomes a target that calls Lazer with that tile.
        if (ScoreManager.Instance.Diamonds.Add(-2))
        {
            LazerButton.interactable = false;
            LazerPopup.SetActive(true);
            BaseTouchHandler.Instance.enabled = false;
            bool AtleastOne = false;
            int ChildCount = BricksParent.childCount;
            for (int i = 0; i < ChildCount; i++)
            {
                Transform t = BricksParent.GetChild(i);

                Image TileImage;
                if ((TileImage = t.GetComponent<Image>()) != null)
                    TileImage.enabled = true;

                Button TileButton;
                if ((TileButton = t.GetComponent<Button>()) != null)
                {
                    AtleastOne = true;
                    TileButton.onClick.RemoveAllListeners();
                    // t is declared inside the loop, so each listener keeps its own tile.
                    TileButton.onClick.AddListener(() => { Lazer(t); });
                    TileButton.enabled = true;
                }
            }
            // With no clickable tile, the 2 diamonds are refunded and the button, popup and touch
            // input are restored.
            if (AtleastOne == false)
            {
                ScoreManager.Instance.Diamonds.Add(2);
                LazerButton.interactable = true;
                LazerPopup.SetActive(false);
                BaseTouchHandler.Instance.enabled = true;
                return;
            }

            SetSuperPower(LazerTransform, ScoreManager.Instance.Lazers, 2);
        }
        else
        {
            StoreManager.Show();
            // The ad offer opens the same tile picker without the refund check.
            StoreManager.Instance.ShowAdOffer(() => {
                StoreManager.Hide();
                LazerButton.interactable = false;
                LazerPopup.SetActive(true);
                BaseTouchHandler.Instance.enabled = false;
                int ChildCount = BricksParent.childCount;
                for (int i = 0; i < ChildCount; i++)
                {
                    Transform t = BricksParent.GetChild(i);

                    Image TileImage;
                    if ((TileImage = t.GetComponent<Image>()) != null)
                        TileImage.enabled = true;

                    Button TileButton;
                    if ((TileButton = t.GetComponent<Button>()) != null)
                    {
                        TileButton.onClick.RemoveAllListeners();
                        TileButton.onClick.AddListener(() => { Lazer(t); });
                        TileButton.enabled = true;
                    }
                }

                SetSuperPower(LazerTransform, ScoreManager.Instance.Lazers, 2);
            });
            
        }
    }

    public void Freeze()
    {
		if (ScoreManager.Instance.Diamonds.Add(-2))
		{
			AudioManager.PlayFreeze();
			// Three charges skip the next three row drops; OnMoveOver uses one per drop.
			FreezeTimes = 3;
			FreezeButton.interactable = false;
	         SetSuperPower(FreezeTransform, ScoreManager.Instance.Freezes, 2);
        }else
        {
            StoreManager.Show();
            // Finishing the ad offer grants the same three charges without charging diamonds.
            StoreManager.Instance.ShowAdOffer(()=> {
                StoreManager.Hide();
                FreezeTimes = 3;
                FreezeButton.interactable = false;
                SetSuperPower(FreezeTransform, ScoreManager.Instance.Freezes, 2);
            });
        }
    }
    public void Magnet()
    {
        // The magnet works only while balls are in flight; it pulls them toward the gather point.
        if (State != GameplayStates.Playing)
            return;

        AudioManager.PlayMagnet();
        BallController.Instance.Magnet(TargetBallLocalPosition);
    }
    public void Bomb()
    {
        
        // A bomb from stock calls SetHealth(-10) on every Brick in the scene. BombBrick objects
        // are not part of FindObjectsOfType<Brick> here.
        if (ScoreManager.Instance.Bombs.Add(-1))
        {
            AudioManager.PlayBomb();

            Brick[] Bricks = FindObjectsOfType<Brick>();

            for (int i = 0; i < Bricks.Length; i++)
            {
                Bricks[i].SetHealth(-10);
            }
            BombAnimator.SetTrigger("blast");
        }
        else
        {
            // Buying with diamonds adds one to stock, moves the clamped price index up and calls
            // Bomb again, which then takes the stock path.
            if (ScoreManager.Instance.Diamonds.Add(-BombCosts[BombsPurchased]))
            {
                ScoreManager.Instance.Bombs.Add(1);
                BombsPurchased++;
                if (BombsPurchased >= BombCosts.Length)
                    BombsPurchased = BombCosts.Length - 1;
                Bomb();
            }
            else
            {
                StoreManager.Show(()=> { ChangeState(GameplayStates.WaitingForShoot); });
                ChangeState(GameplayStates.Store);
                // Finishing the ad offer applies the blast directly, without adding to or taking
                // from stock.
                StoreManager.Instance.ShowAdOffer(() =>
                {
                    StoreManager.Hide();
                    Brick[] Bricks = FindObjectsOfType<Brick>();

                    for (int i = 0; i < Bricks.Length; i++)
                    {
                        Bricks[i].SetHealth(-10);
                    }
                    BombAnimator.SetTrigger("blast");
                });
            }
        }
        SetSuperPower(BombTransform, ScoreManager.Instance.Bombs, BombCosts[BombsPurchased]);
    }
    public void BombNeighbours(Transform BombTransform)
    {
        
    }
        #endregion
    public void PlayClick()
    {
        AudioManager.PlayClick();
    }
}
