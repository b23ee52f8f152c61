/*
 * Scene-held prefab and sprite references for other scripts, plus a static brick table and a
 * shared random generator. Start fills Prefab_Bricks so that code can pick a brick prefab by
 * casting a TileType to int. The table is null until that Start has run.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SharedReferences : Singleton<SharedReferences>
{
    public GameObject Prefab_Square, Prefab_Emoji, Prefab_Triangle1, Prefab_Triangle2, Prefab_Triangle3, Prefab_Triangle4, Prefab_AddBalls, Prefab_Lazer, Prefab_LazerV, Prefab_Bomb;
    public GameObject Prefab_LazerAnimation, Prefab_LeaderboardEntry;
    public GameObject Prefab_BombAnimation, Prefab_BreakAnimation, Prefab_Store, Prefab_Score;
    public GameObject Prefab_RateUs;
    /// <summary>
    /// Created once per run when the class is first used and seeded from the clock's millisecond
    /// component; RegisterUser draws its name number from it.
    /// </summary>
    public static System.Random SysRandom = new System.Random(DateTime.Now.Millisecond);
    /// <summary>
    /// Static, so it stays filled after this object is gone and is rebuilt each time a
    /// SharedReferences starts.
    /// </summary>
    public static GameObject[] Prefab_Bricks;
    public Sprite[] BallSprites;

    private void Start()
    {
        // Sized one past the largest TileType value and indexed by enum value, so every TileType
        // value, Bomb included, has a slot.
        Prefab_Bricks = new GameObject[Utils.GetMaxValue<TileType>()];
        Prefab_Bricks[(int)TileType.Block] = Prefab_Square;
        Prefab_Bricks[(int)TileType.Emoji] = Prefab_Emoji;
        Prefab_Bricks[(int)TileType.Triangle1] = Prefab_Triangle1;
        Prefab_Bricks[(int)TileType.Triangle2] = Prefab_Triangle2;
        Prefab_Bricks[(int)TileType.Triangle3] = Prefab_Triangle3;
        Prefab_Bricks[(int)TileType.Triangle4] = Prefab_Triangle4;
        Prefab_Bricks[(int)TileType.AddBalls] = Prefab_AddBalls;
        Prefab_Bricks[(int)TileType.LazerH] = Prefab_Lazer;
        Prefab_Bricks[(int)TileType.LazerV] = Prefab_LazerV;
        Prefab_Bricks[(int)TileType.Bomb] = Prefab_Bomb;
    }
}
