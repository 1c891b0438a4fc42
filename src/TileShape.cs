/// <summary>
/// Shapes a tile can take, from End through Booster.
/// </summary>
public enum TileShape
{
    End,
    Line,
    SmallTurn,
    LargeTurn,
    Split,
    Cross,
    Round,
    SmallSlope,
    LargeSlope,
    HalfTwist,
    FullTwist,
    Booster
}
