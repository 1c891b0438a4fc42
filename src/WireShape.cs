/// <summary>
/// Wire piece kinds; Wire's pulse coroutine branches on each one.
/// </summary>
public enum WireShape : byte
{
    End,
    Line,
    Split,
    Slope,
    Turn
}
