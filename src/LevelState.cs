/// <summary>
/// Byte-sized level states, from Starting through Stopped in declaration order.
/// </summary>
public enum LevelState : byte
{
    Starting,
    Started,
    Pausing,
    Paused,
    Unpausing,
    Stopping,
    Stopped
}
