/// <summary>
/// Causes of player death; None is the zero default.
/// </summary>
public enum PlayerCauseOfDeath
{
    None,
    OutOfBounds,
    Laser
}
