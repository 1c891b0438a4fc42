/// <summary>
/// The counters and times of one play of a level.
/// </summary>
public class LevelStatistics
{
	public int NumBoosts;
	public int NumTerminalActivations;
	public int NumRiftCrossings;
	public int NumDeaths;
	public int NumOutOfBoundsDeaths;
	public int NumLaserDeaths;

	public float PlayTime;
	public float TotalAirTime;
	public float MaxAirTime;
	public float DrunkTime;
	public float SpeedrunnerModeTime;
}
