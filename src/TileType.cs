/// <summary>
/// Eleven tile kinds; Empty is zero, so default tiles read Empty.
/// </summary>
public enum TileType {
    Empty,
    Block,
    Triangle1,
    Triangle2,
    Triangle3,
    Triangle4,
    Emoji,
    AddBalls,
    LazerH,
    LazerV,
    Bomb
}
