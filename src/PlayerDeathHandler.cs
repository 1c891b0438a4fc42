/// <summary>
/// Callback type receiving the cause of a player's death.
/// </summary>
public delegate void PlayerDeathHandler(PlayerCauseOfDeath causeOfDeath);
