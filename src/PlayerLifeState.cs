/// <summary>
/// Byte-sized player life stages, Spawning through Dead in order.
/// </summary>
public enum PlayerLifeState : byte
{
    Spawning,
    Alive,
    Despawning,
    Dead
}
