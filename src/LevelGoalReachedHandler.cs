/// <summary>
/// Parameterless callback type for reaching a level goal.
/// </summary>
public delegate void LevelGoalReachedHandler();
