/*
 * Runs one loaded level scene from start to finish. Awake collects the scene's tiles, boosters,
 * terminals, gates, rifts and root rigidbodies, sorting several of them by dimension, and
 * subscribes to their events. Start launches the start coroutine; after it the state moves between
 * Started, Pausing, Paused and Unpausing through coroutines that block the timeline with wipe
 * transitions. Every frame, Update records a respawn snapshot while the player stands on a safe
 * tile, and a respawn restores the world from that snapshot. Statistics come from object events,
 * and a static speedrun timer keeps running across scene loads while levels are cleared in order.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Scene-wide controller reached through the static Instance. Other objects learn of lifecycle
/// changes through SendMessage broadcasts such as OnLevelStarted and OnLevelStopped.
/// </summary>
public class Level : MonoBehaviour
{
	#region Constants

	public const float StartDuration = 2.0f;
	public const float StopDuration = 2.0f;
	public const float PauseDuration = 1.0f;
	public const float UnpauseDuration = 1.0f;

	public const int ThumbnailWidth = 640;
	public const int ThumbnailHeight = 480;

	public const float ThumbnailOrthographicSize = 5.0f;

	/// <summary>
	/// Distance above or below a safe tile's SafePoint, along the tile's up axis, at which the
	/// player respawns.
	/// </summary>
	public const float RespawnHeight = 0.65f;
	#endregion

	#region Editor

	/// <summary>
	/// World-space box. Once the level has started, a living player outside it is respawned with
	/// cause OutOfBounds.
	/// </summary>
	public Bounds DeathBoxBounds;

	public Vector3 BackgroundOffset;
	/// <summary>
	/// Zero keeps the background prefab's own FarnessFactor; any other value replaces it.
	/// </summary>
	public float BackgroundFarnessOverride;

	public Vector3 ThumbnailFocus = new Vector3(0, 0, 0);
	public Vector3 ThumbnailCameraOffsetDirection = new Vector3(0, 1, 0);

	public GameObject BackgroundPrefab;
	public GameObject HudPrefab;
	#endregion

	#region Fields
	private float _gravityMagnitude;
	private int _levelIndex;

	private LevelState _state;

	private Tile[] _tiles;
	private Tile[] _positiveTiles;
	private Tile[] _negativeTiles;

	private LevelSpawn _spawn;
	private LevelGoal _goal;
	private Gate[] _gates;
	private ScriptedTrack[] _scriptedTracks;

	private Booster[] _boosters;
	private Booster[] _positiveBoosters;
	private Booster[] _negativeBoosters;

	private Terminal[] _terminals;
	private Terminal[] _positiveTerminals;
	private Terminal[] _negativeTerminals;

	private Rift[] _rifts;
	/// <summary>
	/// Filled at runtime through RegisterRiftCrosser and UnregisterRiftCrosser rather than by a
	/// scene search in Awake.
	/// </summary>
	private List<RiftCrosser> _riftCrossers;

	/// <summary>
	/// Transforms of root objects that carry a Rigidbody. Their poses are saved in the respawn
	/// snapshot and put back on respawn.
	/// </summary>
	private Transform[] _movables;

	private Player _player;
	private LevelStatistics _statistics;
	private LevelRespawnInfo _respawnInfo;
	/// <summary>
	/// Incremented for each rift crossing by the player.
	/// </summary>
	private int _dimensionChangeBuffer;
	
	private GameObject _backgroundGo;

	private GameGameplayConfig _gameplayConfig;

	private static Level _instance;
	/// <summary>
	/// Static, so it survives scene loads. -1 means no speedrun chain is active; otherwise it holds
	/// the level index whose play time may be added to _speedrunTime.
	/// </summary>
	private static int _expectedSpeedrunLevelIndex = -1;
	private static float _speedrunTime;
	#endregion

	#region Create and Destroy
	/// <summary>
	/// Unity calls this on load. It caches scene objects and must run before Start, which uses
	/// _spawn and _respawnInfo.
	/// </summary>
	void Awake()
	{
		// If the game is missing, We're in a dev map, so fix this
		if(Game.Instance == null)
		{
			// Playing a level scene directly: remember its name and load the "game" scene, which
			// presumably brings up Game and then the level. Nothing else is set up here.
			Game.LevelToTest = Application.loadedLevelName;
			Application.LoadLevel("game");
			return;
		}

		// The first Level assigned stays the Instance; a later one does not replace it.
		if(_instance == null)
			_instance = this;

		_gravityMagnitude = Physics.gravity.magnitude;
		_levelIndex = Game.Instance.GetLevelIndex(Application.loadedLevelName);

		_tiles = FindObjectsOfType(typeof(Tile)) as Tile[];
		_positiveTiles = _tiles.Where(t => t.GetDimension() == Dimension.Positive).ToArray();
		_negativeTiles = _tiles.Where(t => t.GetDimension() == Dimension.Negative).ToArray();

		_scriptedTracks = FindObjectsOfType(typeof(ScriptedTrack)) as ScriptedTrack[];

		// Gather boosters by their dimension
		_boosters = FindObjectsOfType(typeof(Booster)) as Booster[];
		_positiveBoosters = _boosters.Where(t => t.GetDimension() == Dimension.Positive).ToArray();
		_negativeBoosters = _boosters.Where(t => t.GetDimension() == Dimension.Negative).ToArray();

		// Gather terminals by their dimension
		_terminals = FindObjectsOfType(typeof(Terminal)) as Terminal[];
		_positiveTerminals = _terminals.Where(t => t.GetDimension() == Dimension.Positive).ToArray();
		_negativeTerminals = _terminals.Where(t => t.GetDimension() == Dimension.Negative).ToArray();

		// Find the spawn and the goal
		_spawn = FindObjectOfType(typeof(LevelSpawn)) as LevelSpawn;
		_goal = FindObjectOfType(typeof(LevelGoal)) as LevelGoal;
		_gates = FindObjectsOfType(typeof(Gate)) as Gate[];
		
		// Find the rifts
		_rifts = FindObjectsOfType(typeof(Rift)) as Rift[];

		// Find the rift crossers
		_riftCrossers = new List<RiftCrosser>();

		// Find all roots that have rigidbodies
		_movables = FindObjectsOfType(typeof(Rigidbody)).Cast<Rigidbody>().Where
		(
			r => r.transform.parent == null
		).Select
		(
			r => r.transform
		).ToArray();

		// Register events
		_goal.Reached += OnGoalReached;

		for(int i = 0; i < _gates.Length; i++)
		{
			// Each gate must have both rifts set, because crossings are counted from these two
			// events.
			_gates[i].PositiveRift.Crossed += OnRiftCrossed;
			_gates[i].NegativeRift.Crossed += OnRiftCrossed;
		}

		for(int i = 0; i < _boosters.Length; i++)
		{
			_boosters[i].Used += OnBoosterUsed;
		}

		for(int i = 0; i < _terminals.Length; i++)
			_terminals[i].Activated += OnTerminalActivated;

		// Create the respawn info
		_respawnInfo = new LevelRespawnInfo();
	}

	void OnBoosterUsed(Booster booster)
	{
		_statistics.NumBoosts++;
	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.red;

		// Editor-only aid: outlines the death box and marks the thumbnail focus point.
		Gizmos.DrawWireCube(DeathBoxBounds.center, DeathBoxBounds.size);
		Gizmos.DrawSphere(ThumbnailFocus, 0.25f);
	}

	void OnDestroy()
	{
		// Clears the static reference only if this object owns it.
		if(_instance == this)
			_instance = null;

		// Just in case
		if(LevelCamera.Instance != null)
			LevelCamera.Instance.enabled = false;
	}
	#endregion

	#region Properties
	public static Level Instance
	{
		get
		{
			return _instance;
		}
	}

	public static float SpeedrunTime { get { return _speedrunTime; } }

	public string LevelName
	{
		get
		{
			return Application.loadedLevelName;
		}
	}

	public int LevelIndex
	{
		get
		{
			return _levelIndex;
		}
	}

	public int ChapterIndex
	{
		// Example with 10 levels per chapter: level index 23 gives chapter 2, and
		// ChapterLevelIndex below gives 3.
		get
		{
			return _levelIndex / Game.NumLevelsPerChapter;
		}
	}

	public int ChapterLevelIndex
	{
		get
		{
			return _levelIndex % Game.NumLevelsPerChapter;
		}
	}

	public LevelState State { get { return _state; } }

	public Tile[] Tiles { get { return _tiles; } }
	public Tile[] PositiveTiles { get { return _positiveTiles; } }
	public Tile[] NegativeTiles { get { return _negativeTiles; } }

	public LevelSpawn Spawn { get { return _spawn; } }
	public LevelGoal Goal { get { return _goal; } }
	public Gate[] Gates { get { return _gates; } }

	public Booster[] Boosters { get { return _boosters; } }
	public ScriptedTrack[] ScriptedTracks { get { return _scriptedTracks; } }

	public Terminal[] Terminals { get { return _terminals; } }
	public Terminal[] PositiveTerminals { get { return _positiveTerminals; } }
	public Terminal[] NegativeTerminals { get { return _negativeTerminals; } }

	public Rift[] Rifts { get { return _rifts; } }
	/// <summary>
	/// Returns a new array copy on each call, so callers can't change the registered list.
	/// </summary>
	public RiftCrosser[] RiftCrossers { get { return _riftCrossers.ToArray(); } }

	public LevelStatistics Statistics { get { return _statistics; } }

	public float GravityMagnitude { get { return _gravityMagnitude; } }

	public bool WasPerfectRun
	{
		get
		{
			if(_statistics == null)
				return false;

			// A run counts as perfect when the player used no more terminal activations than the
			// level's required count.
			return _statistics.NumTerminalActivations <= Game.Instance.GetLevelRequiredActions(_levelIndex);
		}
	}
	#endregion

	#region Events
	public event PlayerDeathHandler PlayerDied;
	#endregion

	#region Methods
	#region Level Start/Stop
	/// <summary>
	/// The state is Starting until StartAsync ends. Pause, out-of-bounds checks and goal handling
	/// all wait for Started.
	/// </summary>
	void Start()
	{
		_state = LevelState.Starting;
		_statistics = new LevelStatistics();
		_gameplayConfig = Game.Instance.Config.Gameplay;

		StartCoroutine("StartAsync");
		StartCoroutine("UpdateDimensionChangeBufferAsync");
	}

	IEnumerator UpdateDimensionChangeBufferAsync()
	{
		float cooldown = 0.0f;
		while(true)
		{
			if(cooldown > 0.0f)
				cooldown -= Time.unscaledDeltaTime;

			yield return null;
		}
	}

	IEnumerator StartAsync()
	{
		_state = LevelState.Starting;
		
		// A speedrun chain begins only at level 0 with speedrunner mode on, and starting it resets
		// the timer.
		if(_levelIndex == 0 && _gameplayConfig.Speedrunner)
		{
			_expectedSpeedrunLevelIndex = 0;
			_speedrunTime = 0.0f;
		}
		
		Time.timeScale = 1.0f;

		// Drops terminal dispatches left over from an earlier level.
		Terminal.ClearDispatches();

		// Instantiate the background object (behind the level) if it's not null
		if(BackgroundPrefab != null)
		{
			_backgroundGo = Instantiate(BackgroundPrefab, Camera.main.transform.position, Quaternion.identity) as GameObject;
			_backgroundGo.name = BackgroundPrefab.name;

			BackgroundObject backgroundObj = _backgroundGo.GetComponent<BackgroundObject>();
			backgroundObj.Offset = BackgroundOffset;

			if(BackgroundFarnessOverride != 0.0f)
				backgroundObj.FarnessFactor = BackgroundFarnessOverride;
		}

		// The first respawn snapshot is the spawn pose, taken before any safe tile is reached.
		_player = _spawn.SpawnPlayer();

		if(LevelCamera.Instance != null)
			LevelCamera.Instance.enabled = true;

		_respawnInfo.PlayerPosition = _player.transform.position;
		_respawnInfo.PlayerRotation = _player.transform.rotation;
		_respawnInfo.PlayerDimension = _player.GetDimension();

		// Notify all living GameObjects of the start
		GameObject[] allGameObjects = FindObjectsOfType(typeof(GameObject)) as GameObject[];
		foreach(GameObject go in allGameObjects)
			go.SendMessage("OnLevelStarted", SendMessageOptions.DontRequireReceiver);
			
		// Loads the menu scene additively every time a level starts.
		Application.LoadLevelAdditive("menu");

		// Show hud
		if(HudPrefab != null)
		{
			GameObject hudGo = Instantiate(HudPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			hudGo.name = HudPrefab.name;

			HUD.Instance.SetCrosshairDimension(_player.GetDimension());
			// The crosshair stays hidden for StartDuration. The state becomes Started only after
			// that wait plus one frame, or after one frame if there is no HudPrefab.
			HUD.Instance.Crosshair.gameObject.SetActive(false);
			yield return new WaitForSeconds(StartDuration);
			HUD.Instance.Crosshair.gameObject.SetActive(true);
		}

		yield return null;

		_state = LevelState.Started;
		// Locks the cursor once play begins; UpdateUtility keeps re-applying the lock.
		Screen.lockCursor = true;

		yield break;
	}

	/// <summary>
	/// With immediate true, StopAsync reaches yield break without ever yielding, so it runs to
	/// completion inside this call. The player is despawned and the state is Stopped before the
	/// caller moves on.
	/// </summary>
	public void StopImmediate()
	{
		StartCoroutine("StopAsync", true);
	}

	IEnumerator StopAsync(bool immediate)
	{
		_state = LevelState.Stopping;

		// Restores normal time so the WaitForSeconds(StopDuration) below can finish even if the
		// level was stopped while paused.
		Time.timeScale = 1.0f;

		Terminal.ClearDispatches();

		// Notify all living GameObjects of the end
		GameObject[] allGameObjects = FindObjectsOfType(typeof(GameObject)) as GameObject[];
		foreach(GameObject go in allGameObjects)
			go.SendMessage("OnLevelStopped", SendMessageOptions.DontRequireReceiver);

		if(_player != null)
		{
			_player.Despawn(true);
			_player = null;
		}

		HUD.Instance.Crosshair.gameObject.SetActive(false);

		// Only the goal path passes false; it waits here while OnGoalReachedAsync runs its wipe.
		if(!immediate)
			yield return new WaitForSeconds(StopDuration);

		HUD.Instance.Hide();

		_state = LevelState.Stopped;

		yield break;
	}

	public void Pause()
	{
		if(_state != LevelState.Started)
			return;

		StartCoroutine("PauseAsync");
	}

	public void Unpause()
	{
		if(_state != LevelState.Paused)
			return;

		StartCoroutine("UnpauseAsync");
	}

	/// <summary>
	/// Retry, Quit and GoToNextLevel all stop synchronously before handing control to Game.
	/// </summary>
	public void Retry()
	{
		StopImmediate();

		Game.Instance.RestartLevel();
	}

	public void Quit(bool goalReached)
	{
		// If we didn't reach the goal in speedrun mode, reset our expected level index
		if(_gameplayConfig.Speedrunner && !goalReached)
		{
			_speedrunTime = 0.0f;
			_expectedSpeedrunLevelIndex = -1;
		}
		
		StopImmediate();

		Game.Instance.GoHome();
	}

	public void GoToNextLevel()
	{
		StopImmediate();

		Game.Instance.GoToNextLevel();
	}

	IEnumerator PauseAsync()
	{
		_state = LevelState.Pausing;

		// Time is frozen at once, so scaled waits would never finish. The wipe loops below
		// therefore add up unscaledDeltaTime instead.
		Time.timeScale = 0.0f;

		// Notify all living GameObjects that level is beginning paused
		GameObject[] allGameObjects = FindObjectsOfType(typeof(GameObject)) as GameObject[];
		foreach(GameObject go in allGameObjects)
			go.SendMessage("OnLevelBeginPausing", SendMessageOptions.DontRequireReceiver);

		Wiper.Instance.Close();

		float timePassed = 0.0f;
		while(timePassed < Wiper.Instance.WipeDuration)
		{
			timePassed += Time.unscaledDeltaTime;
			yield return null;
		}

		// HUD and menu are swapped while the wipe is fully closed, between the close and open
		// phases.
		HUD.Instance.Hide();

		GameMenu.Instance.Show("pause");

		Wiper.Instance.Open();

		timePassed = 0.0f;
		while(timePassed < Wiper.Instance.WipeDuration)
		{
			timePassed += Time.unscaledDeltaTime;
			yield return null;
		}

		_state = LevelState.Paused;

		// Notify all living GameObjects that level has finished pausing
		allGameObjects = FindObjectsOfType(typeof(GameObject)) as GameObject[];
		foreach(GameObject go in allGameObjects)
			go.SendMessage("OnLevelEndPausing", SendMessageOptions.DontRequireReceiver);

		yield break;
	}

	IEnumerator UnpauseAsync()
	{
		_state = LevelState.Unpausing;

		// Notify all living GameObjects that level is beginning unpaused
		GameObject[] allGameObjects = FindObjectsOfType(typeof(GameObject)) as GameObject[];
		foreach(GameObject go in allGameObjects)
			go.SendMessage("OnLevelBeginUnpausing", SendMessageOptions.DontRequireReceiver);

		Wiper.Instance.Close();

		float timePassed = 0.0f;
		while(timePassed < Wiper.Instance.WipeDuration)
		{
			timePassed += Time.unscaledDeltaTime;
			yield return null;
		}

		HUD.Instance.Show();
		GameMenu.Instance.Hide();

		Wiper.Instance.Open();

		timePassed = 0.0f;
		while(timePassed < Wiper.Instance.WipeDuration)
		{
			timePassed += Time.unscaledDeltaTime;
			yield return null;
		}

		// Gameplay time resumes only after the opening wipe finishes, so the world stays frozen
		// for the whole transition.
		Time.timeScale = 1.0f;

		_state = LevelState.Started;

		// Notify all living GameObjects that level has finished unpausing
		allGameObjects = FindObjectsOfType(typeof(GameObject)) as GameObject[];
		foreach(GameObject go in allGameObjects)
			go.SendMessage("OnLevelEndUnpausing", SendMessageOptions.DontRequireReceiver);

		yield break;
	}
	#endregion

	#region Rift Crossers
	/// <summary>
	/// Crossers register themselves. Entries that become null are dropped each frame by
	/// UpdateRiftCrossers.
	/// </summary>
	public void RegisterRiftCrosser(RiftCrosser crosser)
	{
		_riftCrossers.Add(crosser);
	}

	public void UnregisterRiftCrosser(RiftCrosser crosser)
	{
		_riftCrossers.Remove(crosser);
	}
	#endregion

	#region Querying
	/// <summary>
	/// Returns null for any dimension other than Positive or Negative. GetBoosters and GetTerminals
	/// follow the same rule.
	/// </summary>
	public Tile[] GetTiles(Dimension dimension)
	{
		if(dimension == Dimension.Positive)
			return _positiveTiles;
		if(dimension == Dimension.Negative)
			return _negativeTiles;

		return null;
	}

	public Booster[] GetBoosters(Dimension dimension)
	{
		if(dimension == Dimension.Positive)
			return _positiveBoosters;
		if(dimension == Dimension.Negative)
			return _negativeBoosters;

		return null;
	}

	public Terminal[] GetTerminals(Dimension dimension)
	{
		if(dimension == Dimension.Positive)
			return _positiveTerminals;
		if(dimension == Dimension.Negative)
			return _negativeTerminals;

		return null;
	}
	#endregion

	#region Respawn
	public void RespawnPlayer(PlayerCauseOfDeath causeOfDeath)
	{
		StartCoroutine("RespawnPlayerAsync", causeOfDeath);
	}

	/// <summary>
	/// The death counters grow and are never restored. The activation, crossing and boost counts
	/// are rolled back to the snapshot at the end.
	/// </summary>
	IEnumerator RespawnPlayerAsync(PlayerCauseOfDeath causeOfDeath)
	{
		_statistics.NumDeaths++;
		if(causeOfDeath == PlayerCauseOfDeath.OutOfBounds)
			_statistics.NumOutOfBoundsDeaths++;
		else if(causeOfDeath == PlayerCauseOfDeath.Laser)
			_statistics.NumLaserDeaths++;

		if(PlayerDied != null)
			PlayerDied(causeOfDeath);

		// Check to see if we're spawning behind a gate. If we are then we need to spawn on the correct side
		foreach(Gate gate in _gates)
		{
			// A respawn point within 1 unit of a gate and within 0.25 of its plane (local z) is
			// pushed 0.25 along the forward axis of the rift for the respawn dimension. The player
			// then appears on that dimension's side instead of inside the gate.
			if(Vector3.Distance(_respawnInfo.PlayerPosition, gate.transform.position) < 1.0f)
			{
				if(Mathf.Abs(gate.transform.InverseTransformPoint(_respawnInfo.PlayerPosition).z) < .25f)
				{
					_respawnInfo.PlayerPosition += gate.GetRift(_respawnInfo.PlayerDimension).transform.forward * .25f;
				}
			}
		}

		_player.Respawn(_respawnInfo);

		// Wait for the respawn to fully finish
		yield return new WaitForSeconds(Wiper.Instance.WipeDuration);

		// Clear the electricity that's on wires
		Wire[] allWires = FindObjectsOfType(typeof(Wire)) as Wire[];
		foreach(Wire wire in allWires)
			wire.ClearActivity();

		// Destroy all on-wire pulses
		Pulse[] allPulses = FindObjectsOfType(typeof(Pulse)) as Pulse[];
		foreach(Pulse pulse in allPulses)
			Destroy(pulse.gameObject);

		// Stop flipping on all flippers
		Flipper[] allFlippers = FindObjectsOfType(typeof(Flipper)) as Flipper[];
		foreach(Flipper flipper in allFlippers)
			flipper.StopFlipping(true);

		// Clear the queued dispatches
		Terminal.ClearDispatches();

		// Restore movables to their old positions
		foreach(KeyValuePair<Transform, Vector3> movablePositionPair in _respawnInfo.MovablePositions)
			movablePositionPair.Key.position = movablePositionPair.Value;

		// Restore other movables to their old orientations
		foreach(KeyValuePair<Transform, Quaternion> movableRotationPair in _respawnInfo.MovableRotations)
			movableRotationPair.Key.rotation = movableRotationPair.Value;

		// Restore scripted tracks to their old states
		foreach(KeyValuePair<ScriptedTrack, ScriptedTrackState> scriptedTrackStatePair in _respawnInfo.ScriptedTrackStates)
			scriptedTrackStatePair.Key.RestoreState(scriptedTrackStatePair.Value);

		// Restore statistics
		_statistics.NumTerminalActivations = _respawnInfo.NumTerminalActivations;
		_statistics.NumRiftCrossings = _respawnInfo.NumRiftCrossings;
		_statistics.NumBoosts = _respawnInfo.NumBoosts;
	}
	#endregion

	#region Update
	/// <summary>
	/// The respawn snapshot is taken before the out-of-bounds check, and the check can start a
	/// respawn in the same frame.
	/// </summary>
	void Update()
	{
		UpdateRifts();
		UpdateRiftCrossers();

		UpdateRespawnInfo();
		UpdatePlayerOutOfBounds();
		UpdateStatistics();

		UpdatePause();
		UpdateUtility();
	}

	/// <summary>
	/// Rifts are sorted farthest first. Each rift camera's depth is its index, so the farthest gets
	/// depth 0 and renders first, and nearer rifts draw over it.
	/// </summary>
	void UpdateRifts()
	{
		// Sort rifts by how far away their camera is from the main camera that's rendering
		// Render the furthest away ones first
		Array.Sort(_rifts, CompareRifts);

		// Adjust the depths of the cameras
		for(int i = 0; i < _rifts.Length; i++)
			_rifts[i].RiftCamera.depth = i;
	}

	void UpdateRiftCrossers()
	{
		// Remove all null or destroyed rift crossers
		_riftCrossers.RemoveAll(crosser => crosser == null);
	}

	void UpdateRespawnInfo()
	{
		// The snapshot is taken only when the player is alive, grounded, on the last safe tile,
		// and the terminal network is idle. A respawn therefore never restores a mid-signal state.
		if(_player != null && _player.LifeState == PlayerLifeState.Alive && _player.IsGrounded && _player.LastSafeTile != null && _player.CurrentTile == _player.LastSafeTile && !Terminal.IsNetworkBusy)
		{
			Transform playerTransform = _player.transform;
			Transform lastSafeTileTransform = _player.LastSafeTile.transform;
			bool above = lastSafeTileTransform.InverseTransformPoint(playerTransform.position).y > 0.0f;

			// Update our respawn info
			_respawnInfo.PlayerPosition = _player.LastSafeTile.SafePoint + lastSafeTileTransform.up * Level.RespawnHeight * (above ? 1.0f : -1.0f) + UnityEngine.Random.insideUnitSphere * 0.02f;
			_respawnInfo.PlayerRotation = playerTransform.rotation;
			_respawnInfo.PlayerDimension = lastSafeTileTransform.GetDimension();
			_respawnInfo.NumTerminalActivations = _statistics.NumTerminalActivations;
			_respawnInfo.NumRiftCrossings = _statistics.NumRiftCrossings;
			_respawnInfo.NumBoosts = _statistics.NumBoosts;

			// Update the scripted tracks
			foreach(ScriptedTrack scriptedTrack in _scriptedTracks)
				_respawnInfo.ScriptedTrackStates[scriptedTrack] = scriptedTrack.GetCurrentState();

			// Save the orientations of all root rigidbodies
			foreach(Transform root in _movables)
			{
				_respawnInfo.MovablePositions[root] = root.position;
				_respawnInfo.MovableRotations[root] = root.rotation;
			}
		}
	}

	void UpdatePlayerOutOfBounds()
	{
		// Trigger a respawn if our player falls out of bounds
		if(_state == LevelState.Started)
		{
			// Requires _player to be set whenever the state is Started.
			if(_player.LifeState != PlayerLifeState.Alive)
				return;

			if(!DeathBoxBounds.Contains(_player.transform.position))
				RespawnPlayer(PlayerCauseOfDeath.OutOfBounds);
		}
	}

	void UpdateStatistics()
	{
		if(_state == LevelState.Started)
		{
			// Scaled delta time. The timers only advance in Started, so paused and transition time
			// is excluded.
			_statistics.PlayTime += Time.deltaTime;

			if(_player.IsAirborne)
				_statistics.TotalAirTime += Time.deltaTime;

			_statistics.MaxAirTime = Mathf.Max(_statistics.MaxAirTime, _player.AirTime);

			if(Controls.IsDrunk)
				_statistics.DrunkTime += Time.deltaTime;
				
			if(_gameplayConfig.Speedrunner)
			{
				_statistics.SpeedrunnerModeTime += Time.deltaTime;
					
				// The timer advances only while the current level is the next one expected in the
				// chain. Playing any other level clears the chain.
				if(_levelIndex == _expectedSpeedrunLevelIndex)
				{
					_speedrunTime += Time.deltaTime;
				}
				else
				{
					_speedrunTime = 0.0f;
					_expectedSpeedrunLevelIndex = -1;
				}
			}
		}
	}

	void UpdatePause()
	{
		// Pause on escape key, if the player is alive
		if(Controls.Paused)
		{
			// Pausing needs a living player; unpausing needs the pause page showing with no dialog
			// open. Pressing in other states does nothing.
			if(_state == LevelState.Started && Player.Instance != null && Player.Instance.LifeState == PlayerLifeState.Alive)
			{
				Pause();
			}
			else if(_state == LevelState.Paused && GameMenu.Instance.CurrentPageID == "pause" && !GameMenu.Instance.IsShowingDialog)
			{
				Unpause();
			}
		}
	}

	void UpdateUtility()
	{
		// Relock mouse after you quit fullscreen
		if(_state == LevelState.Started)
		{
			if(!Screen.lockCursor)
			{
				if(Input.GetKeyDown(KeyCode.Mouse0) || Input.GetKeyDown(KeyCode.Mouse1))
				{
					// A click while the cursor is unlocked toggles the lock off and on; the lock
					// is then set again every frame regardless.
					Screen.lockCursor = false;
					Screen.lockCursor = true;
				}
			}

			Screen.lockCursor = true;
		}
	}
	#endregion

	#region Callbacks
	void OnRiftCrossed(Rift rift, RiftCrosser crosser, Dimension startDimension, Dimension targetDimension)
	{
		// Only the player's own crossings are counted; other crossers are ignored.
		if(_player != null && _player.gameObject == crosser.gameObject)
		{
			// Increment the number of rift crossings
			_statistics.NumRiftCrossings++;

			// Notify the camera of our dimension switch
			_dimensionChangeBuffer++;
		}
	}

	void OnTerminalActivated(Terminal terminal, bool ignoreFocus)
	{
		_statistics.NumTerminalActivations++;
	}

	void OnGoalReached()
	{
		StartCoroutine("OnGoalReachedAsync");
	}

	IEnumerator OnGoalReachedAsync()
	{
		// Ignores the goal unless the level is in Started, so a second trigger during stopping
		// does nothing.
		if(_state != LevelState.Started)
			yield break;

		Game.LastCompletedLevelIndex = _levelIndex;
		// Read before ProcessLevelCompletion, which may raise the profile's highest completed
		// index.
		Game.JustCompletedNewLevel = _levelIndex > Game.Instance.PlayerProfile.HighestCompletedLevelIndex;
		Game.Instance.PlayerProfile.ProcessLevelCompletion(_levelIndex);

		if(_gameplayConfig.Speedrunner && _levelIndex == _expectedSpeedrunLevelIndex)
		{
			// Moving the expected index on lets the next level's timer continue the chain.
			_expectedSpeedrunLevelIndex++;
		}
		else
		{
			_speedrunTime = 0.0f;
			_expectedSpeedrunLevelIndex = -1;
		}

		StartCoroutine("StopAsync", false);

		// Wait until just before the wipe
		yield return new WaitForSeconds(StopDuration - Wiper.Instance.WipeDuration);

		// Close the wipe
		Wiper.Instance.Close();

		// Wait until the wipe is totally closed
		yield return new WaitForSeconds(Wiper.Instance.WipeDuration);

		// Show the summary
		GameMenu.Instance.Show("summary");

		Wiper.Instance.Open();
	}

	static int CompareRifts(Rift a, Rift b)
	{
		// The comparison is negated so Array.Sort orders rifts by descending DistanceToCamera.
		return -a.DistanceToCamera.CompareTo(b.DistanceToCamera);
	}
	#endregion
	#endregion
}
