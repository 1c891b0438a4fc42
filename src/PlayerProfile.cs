using UnityEngine;

/// <summary>
/// Stores progress information for a given human player.
/// </summary>
public class PlayerProfile
{

	private bool			_isLoaded;
	private bool			_isSaved;
	private bool[]			_levelPerfection;
	
	
	/// <summary>
	/// Constructs a <c>PlayerProfile</c> instance.
	/// </summary>
	public PlayerProfile()
	{
		_isLoaded = false;
		_isSaved = false;
		
		// One flag per level, indexed by level index; sized once, so a change to Game.NumLevels
		// after construction is not picked up.
		_levelPerfection = new bool[ Game.NumLevels ];
	}
	
	/// <summary>
	/// Gets whether the player profile has been loaded.
	/// </summary>
	public bool IsLoaded
	{
		get
		{
			return _isLoaded;
		}
	}
	
	/// <summary>
	/// Gets whether the player profile has been saved.
	/// </summary>
	public bool IsSaved
	{
		get
		{
			return _isSaved;
		}
	}
	
	/// <summary>
	/// Gets the level index for the player to play. This is the first made level
	/// after the last completed level, unless no such level exists.
	/// </summary>
	public int HighestPlayableLevelIndex
	{
		get
		{
			// Walks forward from the level after the highest completed one and returns the first
			// level Game reports as made.
			for ( int levelIndex = HighestCompletedLevelIndex + 1; levelIndex < Game.NumLevels; ++levelIndex )
			{
				if ( Game.Instance.IsLevelMade( levelIndex ) )
				{
					return levelIndex;
				}
			}
			
			// No made level lies ahead, so the player stays on the highest completed level; with
			// nothing completed (-1) this clamps to 0, so this property never returns -1.
			return Mathf.Max( 0, HighestCompletedLevelIndex );
		}
	}
	
	/// <summary>
	/// Gets the chapter index for the player to play, or -1 if no levels are available.
	/// </summary>
	public int HighestPlayableChapterIndex
	{
		get
		{
			var levelIndex = HighestPlayableLevelIndex;
			// Never true, since HighestPlayableLevelIndex is at least 0.
			if ( levelIndex == -1 )
			{
				return -1;
			}
			
			// Chapters are eight levels long: level index 19 is chapter 2, level 3 within it.
			return levelIndex / Game.NumLevelsPerChapter;
		}
	}
	
	/// <summary>
	/// Gets the level index within the chapter for the player to play, or -1 if no levels are available.
	/// </summary>
	public int HighestPlayableChapterLevelIndex
	{
		get
		{
			var levelIndex = HighestPlayableLevelIndex;
			if ( levelIndex == -1 )
			{
				return -1;
			}
			
			return levelIndex % Game.NumLevelsPerChapter;
		}
	}
	
	/// <summary>
	/// Gets the chapter index for the player to play, or -1 if no levels are available.
	/// </summary>
	public int HighestCompletedChapterIndex
	{
		get
		{
			var levelIndex = HighestCompletedLevelIndex;
			if ( levelIndex == -1 )
			{
				return -1;
			}
			
			return levelIndex / Game.NumLevelsPerChapter;
		}
	}
	
	/// <summary>
	/// Gets the level index within the chapter for the player to play, or -1 if no levels are available.
	/// </summary>
	public int HighestCompletedChapterLevelIndex
	{
		get
		{
			var levelIndex = HighestCompletedLevelIndex;
			if ( levelIndex == -1 )
			{
				return -1;
			}
			
			return levelIndex % Game.NumLevelsPerChapter;
		}
	}
	
	/// <summary>
	/// Gets the highest completed level index, or -1 if no level has been completed.
	/// </summary>
	public int HighestCompletedLevelIndex
	{
		get
		{
			// Reads before Load report "nothing completed" rather than whatever PlayerPrefs holds.
			if ( !_isLoaded )
			{
				return -1;
			}
			
			var level = 0;
			// The stored value is kept separately from the per-level flags and is not written by
			// Save.
			if ( GetIntStat( "HIGHEST_COMPLETED_LEVEL_INDEX", out level, -1 ) )
			{
				return level;
			}
			else
			{
				return -1;
			}
		}
		set
		{
			SetIntStat( "HIGHEST_COMPLETED_LEVEL_INDEX", value );
		}
	}
	
	/// <summary>
	/// Gets the number of levels completed with a perfect run. To be counted as a
	/// perfect run, all collectables must be grabbed, the exit must be reached, and
	/// the player must not have left the level speedrun mode.
	/// </summary>
	public int NumPerfectLevels
	{
		get
		{
			if ( !_isLoaded )
			{
				return 0;
			}
			
			var count = 0;
			foreach ( var perfectRun in _levelPerfection )
			{
				if ( perfectRun )
				{
					++count;
				}
			}
			
			return count;
		}
	}
	
	/// <summary>
	/// Loads player profile data.
	/// </summary>
	/// <returns><c>true</c> if the player profile was loaded, <c>false</c> otherwise.</returns>
	public bool Load()
	{
		// Cleared first so the stat accessors refuse to work while the flags are being refilled.
		_isLoaded = false;
		
		// levels
		for ( int levelIndex = 0; levelIndex < Game.NumLevels; ++levelIndex )
		{
			// Any stored value other than 1 reads as not perfect; a missing key defaults to 0.
			_levelPerfection[ levelIndex ] = PlayerPrefs.GetInt( "LEVEL_PERFECT_" + levelIndex, 0 ) == 1;
		}
		
		_isLoaded = true;
		return true;
	}
	
	/// <summary>
	/// Saves player profile data.
	/// </summary>
	/// <returns><c>true</c> if the player profile was saved, <c>false</c> otherwise.</returns>
	public bool Save()
	{
		// Saving before Load would overwrite stored flags with the all-false array built by the
		// constructor.
		if ( !_isLoaded )
		{
			return false;
		}
		
		_isSaved = false;
		
		// levels
		for ( int levelIndex = 0; levelIndex < Game.NumLevels; ++levelIndex )
		{
			// Flags go out as 1 or 0, matching how Load reads them back.
			PlayerPrefs.SetInt( "LEVEL_PERFECT_" + levelIndex, _levelPerfection[ levelIndex ] ? 1 : 0 );
		}
		
		_isSaved = true;
		return true;
	}
	
	/// <summary>
	/// Tries to get the integer value of a local statistic.
	/// </summary>
	/// <returns>
	/// <c>true</c> if the statistic value was retrieved, <c>false</c> otherwise.
	/// </returns>
	/// <param name="statId">The statistic identifier.</param>
	/// <param name="value">The statistic value.</param>
	/// <param name="defaultValue">The default value.</param>
	public bool GetIntStat( string statId, out int value, int defaultValue = 0 )
	{
		// The out value is always assigned, so callers get defaultValue when the profile is not
		// loaded.
		value = defaultValue;
		
		if ( !_isLoaded )
		{
			return false;
		}
		
		value = PlayerPrefs.GetInt( statId, defaultValue );
		return true;
	}
	
	/// <summary>
	/// Tries to get the floating point value of a local statistic.
	/// </summary>
	/// <returns>
	/// <c>true</c> if the statistic value was retrieved, <c>false</c> otherwise.
	/// </returns>
	/// <param name="statId">The statistic identifier.</param>
	/// <param name="value">The statistic value.</param>
	/// <param name="defaultValue">The default value.</param>
	public bool GetFloatStat( string statId, out float value, float defaultValue = 0.0f )
	{
		value = defaultValue;
		
		if ( !_isLoaded )
		{
			return false;
		}
		
		value = PlayerPrefs.GetFloat( statId, defaultValue );
		return true;
	}
	
	/// <summary>
	/// Tries to set the integer value of a local statistic.
	/// </summary>
	/// <returns>
	/// <c>true</c> if the statistic value was set, <c>false</c> otherwise.
	/// </returns>
	/// <param name="statId">The statistic identifier.</param>
	/// <param name="value">The statistic value.</param>
	public bool SetIntStat( string statId, int value )
	{
		if ( !_isLoaded )
		{
			return false;
		}
	
		PlayerPrefs.SetInt( statId, value );
		return true;
	}
	
	/// <summary>
	/// Tries to set the floating point value of a local statistic.
	/// </summary>
	/// <returns>
	/// <c>true</c> if the statistic value was set, <c>false</c> otherwise.
	/// </returns>
	/// <param name="statId">The statistic identifier.</param>
	/// <param name="value">The statistic value.</param>
	public bool SetFloatStat( string statId, float value )
	{
		if ( !_isLoaded )
		{
			return false;
		}
	
		PlayerPrefs.SetFloat( statId, value );
		return true;
	}
	
	/// <summary>
	/// Tries to offset the integer value of a local statistic.
	/// </summary>
	/// <returns>
	/// <c>true</c> if the statistic value was set, <c>false</c> otherwise.
	/// </returns>
	/// <param name="statId">The statistic identifier.</param>
	/// <param name="delta">The value to add to the current value.</param>
	/// <param name="defaultValue">The default value.</param>
	public bool OffsetIntStat( string statId, int delta, int defaultValue = 0 )
	{
		if ( !_isLoaded )
		{
			return false;
		}
		
		var currentValue = 0;
		if ( !GetIntStat( statId, out currentValue, defaultValue ) )
		{
			return false;
		}
		
		var newValue = currentValue + delta;
		return SetIntStat( statId, newValue );
	}
	
	/// <summary>
	/// Tries to offset the floating point value of a local statistic.
	/// </summary>
	/// <returns>
	/// <c>true</c> if the statistic value was set, <c>false</c> otherwise.
	/// </returns>
	/// <param name="statId">The statistic identifier.</param>
	/// <param name="delta">The value to add to the current value.</param>
	/// <param name="defaultValue">The default value.</param>
	public bool OffsetFloatStat( string statId, float delta = 1.0f, float defaultValue = 0.0f )
	{
		if ( !_isLoaded )
		{
			return false;
		}
		
		var currentValue = 0.0f;
		if ( !GetFloatStat( statId, out currentValue, defaultValue ) )
		{
			return false;
		}
		
		var newValue = currentValue + delta;
		return SetFloatStat( statId, newValue );
	}
	
	/// <summary>
	/// Tries to get the value of a local achievement.
	/// </summary>
	/// <returns>
	/// <c>true</c> if the achievement was retrieved, <c>false</c> otherwise.
	/// </returns>
	/// <param name="achvId">The achievement identifier.</param>
	/// <param name="achieved">Whether the achievement was achieved.</param>
	public bool GetAchievement( string achvId, out bool achieved )
	{
		achieved = false;
		
		if ( !_isLoaded )
		{
			return false;
		}
		
		// Reports success while leaving achieved false.
		return true;
	}
	
	/// <summary>
	/// Tries to set the value of a local achievement.
	/// </summary>
	/// <returns>
	/// <c>true</c> if the achievement was set, <c>false</c> otherwise.
	/// </returns>
	/// <param name="achvId">The achievement identifier.</param>
	/// <param name="achieved">Whether the achievement was achieved.</param>
	public bool SetAchievement( string achvId, bool achieved )
	{
		if ( !_isLoaded )
		{
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Records a finished level, updates perfect-run flags and achievements, then writes the flags
	/// to PlayerPrefs.
	/// </summary>
	public void ProcessLevelCompletion( int levelIndex )
	{
		// Taking the maximum keeps replaying an earlier level from lowering progress.
		HighestCompletedLevelIndex = Mathf.Max( HighestCompletedLevelIndex, levelIndex );
		
		var levelStatistics = Level.Instance.Statistics;
		// The two times count as equal within half a second.
		if ( Mathf.Abs( levelStatistics.DrunkTime - levelStatistics.PlayTime ) < 0.5f )
		{
			var achieved = false;
			if ( GetAchievement( "BLANK", out achieved ) && !achieved )
			{
				SetAchievement( "BLANK", true );
			}
		}
		
		// only count perfect runs for speedrunner mode perfect runs
		if ( levelStatistics.SpeedrunnerModeTime == 0.0f )
		{
			// check if level was completed perfectly
			if ( Level.Instance.WasPerfectRun )
			{
				SetLevelPerfect( levelIndex, true );
			}
			
			// check if all levels completed perfectly
			var numPerfectLevels = NumPerfectLevels;
			// Every level flag must be set; NumPerfectLevels cannot exceed the array length.
			if ( numPerfectLevels >= Game.NumLevels )
			{
				SetAchievement( "PERFECT", true );
			}
		}
		
		// Writes only the per-level flags; the highest completed index was already written through
		// SetIntStat.
		Save();
	}
	
	public bool IsLevelPerfect( int levelIndex )
	{
		if ( !_isLoaded )
		{
			return false;
		}
		
		// levelIndex must be within 0 to Game.NumLevels - 1 or the array access throws.
		return _levelPerfection[ levelIndex ];
	}
	
	public void SetLevelPerfect( int levelIndex, bool perfect )
	{
		if ( !_isLoaded )
		{
			return;
		}
		
		_levelPerfection[ levelIndex ] = perfect;
	}
	
}
