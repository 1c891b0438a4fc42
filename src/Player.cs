/*
 * Drives one first-person character body under Unity. Each Update with a non-zero time scale runs
 * a fixed sequence: it raycasts for ground, carries the body along with moving ground, turns the
 * view and picks a focused terminal, applies movement and jumps to the rigidbody, realigns with
 * the ground normal, switches walk animations and advances timers. Later steps read the ground,
 * tile and timer fields that earlier steps or earlier frames set. Spawn, despawn, respawn and
 * boost run as coroutines that turn the control flags and the Gravitator off and back on, and each
 * Update step skips its work while its matching flag is false.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Uses the collider, rigidbody and animation on its own object, the Gravitator and RiftCrosser
/// components beside them, and the audio source on Feet.
/// </summary>
public class Player : MonoBehaviour
{
	/// <summary>
	/// Seconds the initial spawn glide lasts; DespawnDuration is how long the final despawn pulls
	/// the body toward the goal.
	/// </summary>
	public float SpawnDuration;
	public float DespawnDuration;

	/// <summary>
	/// Degrees. A ground hit whose normal is more than this angle away from the body's up axis is
	/// not treated as standing ground.
	/// </summary>
	public float MaxGroundSlope;
	/// <summary>
	/// Per-second factor used both to turn the body toward the ground normal and to pull it to
	/// standing height.
	/// </summary>
	public float GroundAlignmentRate;

	public float CarryVelocityFactor;

	/// <summary>
	/// Degree limits for _lookPitch, which becomes the Head's local X rotation; vertical look input
	/// is subtracted, so positive input lowers the value.
	/// </summary>
	public float MaxLookPitch;
	public float MinLookPitch;

	public float MaxGroundSpeed;
	public float MaxAirSpeed;
	/// <summary>
	/// Speeds are planar, in the body's local X/Z. When grounded deceleration would leave less than
	/// StoppingSpeed, the body stops outright.
	/// </summary>
	public float StoppingSpeed;

	public float GroundAcceleration;
	/// <summary>
	/// The drunk variants replace the normal ground rates whenever Controls.IsDrunk is true.
	/// </summary>
	public float DrunkGroundAcceleration;
	public float GroundDeceleration;
	public float DrunkGroundDeceleration;
	public float AirAcceleration;

	/// <summary>
	/// A jump replaces local vertical velocity with this value, and multiplies local X and Z by
	/// JumpLateralSpeedScale.
	/// </summary>
	public float JumpVerticalSpeed;
	public float JumpLateralSpeedScale;
	/// <summary>
	/// Seconds of unbroken movement input needed before an auto jump may fire.
	/// </summary>
	public float AutoJumpWalkTimeThreshold;
	public float AutoJumpStopStrength;
	/// <summary>
	/// Seconds after leaving ground in which a manual jump is still accepted; an auto jump fires
	/// when air time crosses half of it.
	/// </summary>
	public float GroundlessJumpGracePeriod;

	/// <summary>
	/// ToAngle limits the angle between Eyes.forward and the direction to a terminal; the FromAngle
	/// values limit how far the terminal's own forward may face away from the eyes.
	/// </summary>
	public float MaxTerminalFocusToAngle;
	public float MaxTerminalFocusFromAngle;
	public float MaxTerminalFocusDistance;
	public float MaxNearTerminalFocusFromAngle;
	public float MaxNearTerminalFocusDistance;

	public float GoalCorrectionStrength;
	public float BoostCorrectionStrength;
	public float DespawnAttractorStrength;

	public Transform Hip;
	public Transform Feet;
	public Transform Neck;
	public Transform Head;
	public Transform Eyes;
	public AudioClip SpawnSound;
	public AudioClip DeathSound;
	public AudioClip ThudSound;
	public AnimationCurve SpawnHeightCurve;

	/// <summary>
	/// Height above the feet where the ground ray starts. StopBoosting raises it 3.5 times for one
	/// ground check.
	/// </summary>
	const float _groundRayHeight = 0.2f;
	/// <summary>
	/// A hit closer than this below the feet counts as standing. One closer than
	/// _maxNearGroundHitDistance only sets _nearGround.
	/// </summary>
	const float _maxOnGroundHitDistance = 0.065f;
	const float _maxNearGroundHitDistance = 1.0f;
	const float _minGroundSlope = 0.1f;
	/// <summary>
	/// Depth the body is allowed to sink into the ground when held at standing height.
	/// </summary>
	static float _tilePenetration = 0.05f;

	float _halfHeight;

	PlayerLifeState _lifeState;
	float _lookPitch;
	bool _hasMoveControl;
	bool _hasLookControl;
	bool _hasActionControl;

	/// <summary>
	/// Set by the ground check: _ground is the hit collider's transform, climbed up to its root or
	/// to the first non-Booster rigidbody. _prevGround and _prevGroundMatrix hold last frame's
	/// values for adhesion.
	/// </summary>
	Transform _ground;
	Transform _prevGround;
	Vector3 _groundPoint;
	Vector3 _groundNormal;
	Matrix4x4 _prevGroundMatrix;
	Tile _currentTile;
	Tile _lastSafeTile;
	/// <summary>
	/// Consecutive ground checks that found the same tile, starting at 0 on the first one.
	/// </summary>
	int _numTileFrames;
	bool _nearGround;

	/// <summary>
	/// Per-frame ground translations and their frame times, trimmed to a window of about 0.2
	/// seconds.
	/// </summary>
	List<Vector3> _carryPositionDeltaSamples;
	List<float> _carryTimeDeltaSamples;
	float _totalCarrySamplingTime;

	bool _wasLastJumpAuto;
	Booster _booster;
	bool _isBoosting;
	/// <summary>
	/// Stays true after a boost ends, until the next landing, which keeps auto jump from firing
	/// during that fall.
	/// </summary>
	bool _wasBoosting;
	float _groundTime;
	float _moveTime;
	float _airTime;
	float _boostTime;
	float _noBoostTime;
	float _estimatedBoostDuration;

	Terminal _focusedTerminal;
	float _terminalFocusLostTime;

	float _lastJumpTime;
	float _lastFootstepTime;
	/// <summary>
	/// Reset to _groundRayHeight after every ground check that runs.
	/// </summary>
	float _currentGroundRayHeight;
	bool _isHeadBobbing;
	bool _batMode;
	bool _isJumping;

	GameGameplayConfig _gameplayConfig;
	/// <summary>
	/// Colliders the ground ray skips; the list is emptied whenever a spawn hands control back.
	/// </summary>
	HashSet<Collider> _ignoredGroundObjects;

	static Player _instance;

	public static Player Instance { get { return _instance; } }

	public PlayerLifeState LifeState { get { return _lifeState; } }
	public bool HasMoveControl { get { return _hasMoveControl; } }
	public bool HasLookControl { get { return _hasLookControl; } }
	public bool HasActionControl { get { return _hasActionControl; } }

	public Transform Ground { get { return _ground; } }
	public bool IsGrounded { get { return _ground != null; } }
	public bool IsAirborne { get { return _ground == null; } }
	public float GroundTime { get { return _groundTime; } }
	public float AirTime { get { return _airTime; } }
	public float BoostTime { get { return _boostTime; } }
	/// <summary>
	/// Returns 0 before any boost time has built up, so a zero estimated duration is not divided.
	/// With 0.5 s boosted and 2 s estimated it gives 0.25, and it can go past 1.
	/// </summary>
	public float EstimatedBoostProgress { get { return _boostTime == 0.0f ? 0.0f : _boostTime / _estimatedBoostDuration; } }
	public float NoBoostTime { get { return _noBoostTime; } }
	public bool IsBoosting { get { return _isBoosting; } }
	public float EstimatedBoostDuration { get { return _estimatedBoostDuration; } }
	public Tile CurrentTile { get { return _currentTile; } }
	public Tile LastSafeTile { get { return _lastSafeTile; } }
	public Terminal FocusedTerminal { get { return _focusedTerminal; } }

	void Awake()
	{
		// The first Player to wake keeps Instance; later ones do not replace it.
		if (_instance == null)
		{
			_instance = this;
		}

		// World-space bounds measured once, so _halfHeight reflects scale only as it was at Awake.
		_halfHeight = collider.bounds.size.y / 2.0f;
		_carryPositionDeltaSamples = new List<Vector3>();
		_carryTimeDeltaSamples = new List<float>();
		AnimationState walkState = animation["player_walking"];
		walkState.speed = 1.4f;
		AnimationState smoothWalkState = animation["player_smooth_walking"];
		smoothWalkState.speed = 1.4f;
		_gameplayConfig = Game.Instance.Config.Gameplay;
		_currentGroundRayHeight = _groundRayHeight;
		_ignoredGroundObjects = new HashSet<Collider>();
	}

	void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	void Start()
	{
		// Coroutines here start by string name. In Unity, StopCoroutine with a name only stops
		// coroutines started that way.
		StartCoroutine("SpawnAsync", true);
	}

	public void AddIgnoredGroundObject(Collider collider)
	{
		_ignoredGroundObjects.Add(collider);
	}

	public void RemoveIgnoredGroundObject(Collider collider)
	{
		_ignoredGroundObjects.Remove(collider);
	}

	IEnumerator SpawnAsync(bool isInitial)
	{
		_lifeState = PlayerLifeState.Spawning;
		_hasMoveControl = false;
		_hasLookControl = false;
		_hasActionControl = false;
		// Gravity is off while position is driven directly, so it does not build up velocity
		// during the glide.
		GetComponent<Gravitator>().enabled = false;
		GetComponent<RiftCrosser>().CanCross = false;
		rigidbody.angularVelocity = Vector3.zero;
		rigidbody.velocity = Vector3.zero;
		DimensionalAmbience.Instance.SnapToDimension(DimensionUtils.GetDimension(this));
		AudioSource.PlayClipAtPoint(SpawnSound, transform.position);

		if (isInitial)
		{
			Transform levelSpawnTransform = LevelSpawn.Instance.transform;
			Vector3 initialSpawnPoint = LevelSpawn.Instance.SpawnPoint.position + UnityEngine.Random.insideUnitSphere * 0.02f;
			// Both end points get up to 0.02 units of random jitter. The rest point sits half the
			// body height plus 0.06 above the spawn transform along its up.
			Vector3 finalSpawnPoint = levelSpawnTransform.position + levelSpawnTransform.up * (_halfHeight + 0.06f) + UnityEngine.Random.insideUnitSphere * 0.02f;
			float timePassed = 0.0f;

			while (timePassed < SpawnDuration)
			{
				float progress = timePassed / SpawnDuration;
				// A curve value of 1 puts the body at the spawn point and 0 at the rest point. The
				// loop ends without sampling progress 1, and a SpawnDuration of 0 or less skips
				// it.
				transform.position = Vector3.Lerp(finalSpawnPoint, initialSpawnPoint, SpawnHeightCurve.Evaluate(progress));
				timePassed += Time.deltaTime;
				yield return null;
			}
		}
		else
		{
			// A non-initial spawn only waits out the wipe; the caller has already placed the body.
			yield return new WaitForSeconds(Wiper.Instance.WipeDuration);
		}

		GetComponent<Gravitator>().enabled = true;
		_hasMoveControl = true;
		_hasLookControl = true;
		_hasActionControl = true;
		GetComponent<RiftCrosser>().CanCross = true;
		animation.Play("player_idle");
		// Ignored ground colliders are dropped once control comes back.
		_ignoredGroundObjects.Clear();
		_lifeState = PlayerLifeState.Alive;
	}

	IEnumerator DespawnAsync(bool isFinal)
	{
		// Ends any boost first, so it cannot keep moving the body or give move control back during
		// the despawn.
		StopBoosting();
		_lifeState = PlayerLifeState.Despawning;

		if (_focusedTerminal != null)
		{
			_focusedTerminal.IsFocused = false;
		}

		_focusedTerminal = null;
		_hasMoveControl = false;
		_hasLookControl = false;
		_hasActionControl = false;
		GetComponent<Gravitator>().enabled = false;
		GetComponent<RiftCrosser>().CanCross = false;
		rigidbody.velocity = Vector3.zero;

		if (isFinal)
		{
			Transform levelGoalTransform = LevelGoal.Instance.transform;
			Vector3 despawnPoint = levelGoalTransform.position + levelGoalTransform.up * (_halfHeight + 0.06f);
			float timePassed = 0.0f;

			while (timePassed < DespawnDuration)
			{
				float distFromDespawnPoint = Vector3.Distance(transform.position, despawnPoint);

				if (distFromDespawnPoint > 0.01f)
				{
					// Moves a fixed fraction of the remaining distance each frame. With deltaTime
					// 0.02 and strength 5 it covers 10%, so it nears the point without reaching
					// it, hence the 0.01 snap.
					transform.position = Vector3.Lerp(transform.position, despawnPoint, Time.deltaTime * DespawnAttractorStrength);
				}
				else
				{
					transform.position = despawnPoint;
				}

				timePassed += Time.deltaTime;
				yield return null;
			}
		}
		else
		{
			AudioSource.PlayClipAtPoint(DeathSound, transform.position);
			yield return new WaitForSeconds(Wiper.Instance.WipeDuration);
		}

		rigidbody.angularVelocity = Vector3.zero;
		rigidbody.velocity = Vector3.zero;
		// Dead is set only after the wait or attraction ends. Until then, UpdateTimes keeps
		// zeroing the timers because the state is not Alive.
		_lifeState = PlayerLifeState.Dead;
	}

	/// <summary>
	/// Order matters: the wipe closes, the death despawn waits one wipe duration, and a second wipe
	/// duration plus a frame pass. Only then is the body moved and given its dimension, the wipe
	/// opened, and the spawn waits again. Each yielded StartCoroutine waits for the nested
	/// coroutine to finish.
	/// </summary>
	IEnumerator RespawnAsync(LevelRespawnInfo respawnInfo)
	{
		rigidbody.velocity = Vector3.zero;
		Wiper.Instance.Close();

		yield return StartCoroutine("DespawnAsync", false);

		yield return new WaitForSeconds(Wiper.Instance.WipeDuration);
		yield return null;
		transform.position = respawnInfo.PlayerPosition;
		transform.rotation = respawnInfo.PlayerRotation;
		ResetLook();
		DimensionUtils.SetDimension(this, respawnInfo.PlayerDimension);
		// The main camera is moved to the same dimension, so the terminal occlusion ray, which
		// uses the camera's layer, matches the player.
		DimensionUtils.SetDimension(Camera.main, respawnInfo.PlayerDimension);
		Wiper.Instance.Open();
		yield return StartCoroutine("SpawnAsync", false);
	}

	public void Respawn(LevelRespawnInfo respawnInfo)
	{
		StartCoroutine("RespawnAsync", respawnInfo);
	}

	public void Despawn(bool isFinal = false)
	{
		StartCoroutine("DespawnAsync", isFinal);
	}

	void ResetLook()
	{
		_lookPitch = 0.0f;
		Head.localRotation = Quaternion.identity;
		Neck.localRotation = Quaternion.identity;
		Hip.localRotation = Quaternion.identity;
	}

	/// <summary>
	/// Flips the eyes 180 degrees about Z. While set, UpdateLook negates both look axes and
	/// UpdateMovement negates horizontal input.
	/// </summary>
	public void SetBatMode(bool batMode)
	{
		_batMode = batMode;
		Vector3 eyeEulerAngles = Eyes.localEulerAngles;

		if (_batMode)
		{
			eyeEulerAngles.z = 180.0f;
		}
		else
		{
			eyeEulerAngles.z = 0.0f;
		}

		Eyes.localRotation = Quaternion.Euler(eyeEulerAngles);
	}

	/// <summary>
	/// BoostAsync reads the trajectory from the booster itself through
	/// GetCurrentTrajectoryFunction.
	/// </summary>
	public void Boost(Booster booster, Func<float, Vector3> trajectoryFunc)
	{
		StartCoroutine("BoostAsync", booster);
	}

	IEnumerator BoostAsync(Booster booster)
	{
		_booster = booster;
		_isBoosting = true;
		_wasBoosting = true;
		// Clearing ground and tile keeps adhesion and ground alignment from acting during the
		// boost.
		_ground = null;
		_prevGround = null;
		_currentTile = null;
		// The estimate divides target distance by a fixed 6.5, so a distance of 13 gives 2
		// seconds.
		_estimatedBoostDuration = _booster.TargetDistance / 6.5f;
		Func<float, Vector3> trajectoryFunc = booster.GetCurrentTrajectoryFunction();
		_hasMoveControl = false;
		GetComponent<Gravitator>().enabled = false;
		_boostTime = 0.0f;
		rigidbody.velocity = Vector3.zero;

		while (_isBoosting)
		{
			// Starting a new boost does not stop an older BoostAsync, so an older loop exits once
			// _booster names a different booster.
			if (_booster != booster)
			{
				yield break;
			}

			if (Time.timeScale != 0.0f)
			{
				// Each frame the body closes a fraction of the gap to the trajectory point for the
				// current boost time, so it trails the path rather than sitting exactly on it.
				transform.position = Vector3.Lerp(transform.position, trajectoryFunc(_boostTime), Time.deltaTime * BoostCorrectionStrength);
				_boostTime += Time.deltaTime;
			}

			yield return null;
		}
	}

	public void StopBoosting()
	{
		// Stopped before the flag check, so a running BoostAsync is halted even if _isBoosting was
		// already cleared.
		StopCoroutine("BoostAsync");

		if (!_isBoosting)
		{
			return;
		}

		_booster = null;
		_isBoosting = false;
		_hasMoveControl = true;
		// The taller start height lets the next ground check find ground the body may have sunk
		// into during the boost. The check then restores the normal height.
		_currentGroundRayHeight = _groundRayHeight * 3.5f;
		GetComponent<Gravitator>().enabled = true;
	}

	public void Footstep()
	{
		// Plays only when grounded with movement input, and no more than once every 0.3 seconds.
		if (!IsGrounded || Time.time - _lastFootstepTime < 0.3f || Controls.Movement == Vector3.zero)
		{
			return;
		}

		Feet.audio.pitch = UnityEngine.Random.Range(0.6f, 0.8f);
		Feet.audio.volume = UnityEngine.Random.Range(0.6f, 0.9f);
		Feet.audio.Play();
		_lastFootstepTime = Time.time;
	}

	public void PlayJumpEffects()
	{
		Feet.audio.volume = 1.0f;
		Feet.audio.pitch = 0.8f;
		// Delayed so the sound starts at least 0.15 s after the last footstep. A footstep 0.05 s
		// ago gives a 0.1 s delay.
		Feet.audio.PlayDelayed(Mathf.Max(0.0f, 0.15f - (Time.time - _lastFootstepTime)));
		animation.CrossFade("player_idle");
		_lastFootstepTime = Time.time;
	}

	public void PlayLandingEffects()
	{
		// No landing sound during the first second of level play time, which covers the spawn
		// settling onto the ground.
		if (Level.Instance.Statistics.PlayTime < 1.0f)
		{
			return;
		}

		Feet.audio.volume = 1.0f;
		Feet.audio.pitch = 1.0f;
		Feet.audio.PlayDelayed(Mathf.Max(0.0f, 0.2f - (Time.time - _lastFootstepTime)));
		animation.CrossFade("player_idle");
		_lastFootstepTime = Time.time;
	}

	void Update()
	{
		// While paused, no step runs, so timers and ground state hold still.
		if (Time.timeScale == 0.0f)
		{
			return;
		}

		UpdateGroundInfo();
		UpdateGroundAdhesion();
		UpdateLook();
		UpdateMovement();
		UpdateActions();
		UpdateGroundAlignment();
		UpdateAnimations();
		UpdateTimes();
	}

	void UpdateGroundInfo()
	{
		// Ignore raycasting if we just jumped.
		if (Time.time - _lastJumpTime <= 0.2f)
		{
			return;
		}

		// The ray starts above the feet and points down the player's own up axis. Subtracting the
		// start height from each hit's distance gives the distance below the feet, which is
		// negative for surfaces above them.
		Ray ray = new Ray(transform.position + transform.up * (-_halfHeight + _currentGroundRayHeight), -transform.up);
		// Casts 5 units against the player's own layer plus layer 0.
		RaycastHit[] rayHits = Physics.RaycastAll(ray, 5.0f, (1 << this.gameObject.layer) | 1);
		bool hasHitGround = false;
		bool isLanding = false;
		_nearGround = false;

		if (rayHits.Length > 0)
		{
			// Only a placeholder; it is replaced by a qualifying hit whenever hasHitGround becomes
			// true.
			RaycastHit closestHit = rayHits[0];
			float closestHitDistance = float.MaxValue;

			foreach (RaycastHit potentialHit in rayHits)
			{
				if (potentialHit.collider == this.collider || potentialHit.collider.isTrigger || _ignoredGroundObjects.Contains(potentialHit.collider))
				{
					continue;
				}

				// With a start height of 0.2, a hit at 0.25 is 0.05 below the feet, which counts
				// as standing. A hit at 0.5 is 0.3 below, which only counts as near.
				float rayHitDistance = potentialHit.distance - _currentGroundRayHeight;

				if (rayHitDistance < _maxNearGroundHitDistance)
				{
					_nearGround = true;
				}

				if (rayHitDistance >= _maxOnGroundHitDistance)
				{
					continue;
				}

				float groundSlope = Vector3.Angle(transform.up, potentialHit.normal);

				if (groundSlope > MaxGroundSlope)
				{
					continue;
				}

				hasHitGround = true;

				if (rayHitDistance < closestHitDistance)
				{
					closestHit = potentialHit;
					closestHitDistance = rayHitDistance;
				}
			}

			if (hasHitGround)
			{
				// Landing means ground found on a frame that began airborne; it also ends the
				// post-boost state.
				if (_ground == null)
				{
					isLanding = true;
					_wasBoosting = false;
				}

				if (isLanding)
				{
					PlayLandingEffects();
				}

				_ground = closestHit.collider.transform;
				Transform rawGround = _ground;

				// Climbs until a parent is missing or the current transform has a Rigidbody and no
				// Booster. A collider under a rigidbody platform makes that platform the ground.
				// The hit object itself is tested first.
				while (_ground.parent != null)
				{
					bool isNonBoosterBody = _ground.GetComponent<Rigidbody>() != null && _ground.GetComponent<Booster>() == null;

					if (isNonBoosterBody)
					{
						break;
					}

					_ground = _ground.parent;
				}

				_groundPoint = closestHit.point;
				_groundNormal = closestHit.normal;

				IWalkableSurface walkableSurface = rawGround.GetComponent(typeof(IWalkableSurface)) as IWalkableSurface;

				if (walkableSurface != null)
				{
					bool canStand = true;
					// The surface may move the contact point, bend the normal, or forbid standing,
					// which leaves _currentTile null.
					walkableSurface.GetWalkingParameters(ref _groundPoint, ref _groundNormal, ref canStand);
					Tile potentialTile = rawGround.GetComponent<Tile>();
					Tile prevTile = _currentTile;

					if (canStand && potentialTile.enabled && Vector3.Dot(_groundNormal, rawGround.up) < MaxGroundSlope)
					{
						_currentTile = potentialTile;
					}
					else
					{
						_currentTile = null;
					}

					if (_currentTile != null && _currentTile == prevTile)
					{
						_numTileFrames++;
					}
					else
					{
						_numTileFrames = 0;
					}

					// A tile becomes the last safe tile only on the third consecutive check on it,
					// and only where its IsSafe and IsInSafeRegion both agree for the contact
					// point.
					if (_currentTile != null && _currentTile != _lastSafeTile && _numTileFrames >= 2)
					{
						if (_currentTile.IsSafe && _currentTile.IsInSafeRegion(_groundPoint))
						{
							_lastSafeTile = _currentTile;
						}
					}
				}
				else
				{
					_currentTile = null;
					_numTileFrames = 0;
				}
			}
			else
			{
				_ground = null;
				_groundPoint = Vector3.zero;
				_groundNormal = Vector3.zero;
				_currentTile = null;
				_numTileFrames = 0;
			}
		}
		else
		{
			_ground = null;
			_groundPoint = Vector3.zero;
			_groundNormal = Vector3.zero;
			_currentTile = null;
			_numTileFrames = 0;
		}

		if (_ground != null)
		{
			// Reaching ground ends a jump, which re-enables manual and auto jumps.
			_isJumping = false;
		}

		_currentGroundRayHeight = _groundRayHeight;

		// Fires once, on the frame when air time is about to cross half the grace period. With a
		// 0.2 s grace, 0.09 s in the air and a 0.02 s frame, it jumps. It also needs long enough
		// walking, no ground within 1 unit below, no pressed jump, and no boost since the last
		// landing.
		if (_gameplayConfig.AutoJump && !_isJumping && !_isBoosting && !_nearGround && !_wasBoosting && !Controls.Jumped && _moveTime >= AutoJumpWalkTimeThreshold && _airTime < GroundlessJumpGracePeriod / 2.0f && _airTime + Time.deltaTime >= GroundlessJumpGracePeriod / 2.0f)
		{
			Jump(true);
		}
	}

	void UpdateGroundAdhesion()
	{
		// A tile is set only together with _ground, so _ground is not null here.
		if (_currentTile != null)
		{
			Matrix4x4 currentGroundMatrix = _ground.transform.localToWorldMatrix;

			if (_ground == _prevGround)
			{
				Matrix4x4 localPosMatrix = _ground.transform.worldToLocalMatrix;
				// Ground motion since last frame. The ground's world-to-local and local-to-world
				// factors cancel below, so the body's matrix ends up multiplied by this delta. A
				// platform that slides by one unit slides the body by one unit.
				Matrix4x4 deltaMatrix = currentGroundMatrix * Matrix4x4.Inverse(_prevGroundMatrix);
				Matrix4x4 localObjMatrix = transform.localToWorldMatrix * localPosMatrix;
				Matrix4x4 projMatrix = deltaMatrix * localObjMatrix;
				Matrix4x4 adheredObjMatrix = projMatrix * currentGroundMatrix;
				transform.position = adheredObjMatrix.GetColumn(3);
				// Rotation is rebuilt from the forward and up columns, which keeps the body
				// turning with a rotating platform.
				transform.rotation = Quaternion.LookRotation(adheredObjMatrix.GetColumn(2), adheredObjMatrix.GetColumn(1));
				_carryPositionDeltaSamples.Add(deltaMatrix.GetColumn(3));
				_carryTimeDeltaSamples.Add(Time.deltaTime);
				_totalCarrySamplingTime += Time.deltaTime;

				// Drops the oldest samples until the window is 0.2 seconds or less, but always
				// keeps at least one.
				while (_totalCarrySamplingTime > 0.2f && _carryPositionDeltaSamples.Count > 1)
				{
					_carryPositionDeltaSamples.RemoveAt(0);
					_totalCarrySamplingTime -= _carryTimeDeltaSamples[0];
					_carryTimeDeltaSamples.RemoveAt(0);
				}
			}
			else
			{
				// On new ground, old samples would describe a different body's motion, so the
				// window restarts.
				_carryPositionDeltaSamples.Clear();
				_carryTimeDeltaSamples.Clear();
				_totalCarrySamplingTime = 0.0f;
			}

			_prevGroundMatrix = currentGroundMatrix;
		}

		_prevGround = _ground;
	}

	void UpdateLook()
	{
		// Look input is ignored unless the cursor is locked.
		if (!_hasLookControl || !Screen.lockCursor)
		{
			return;
		}

		Vector2 look = Controls.Look;

		if (_batMode)
		{
			look = -look;
		}

		// Yaw turns the whole body about its own up axis; pitch only turns the Head.
		transform.Rotate(0.0f, look.x, 0.0f, Space.Self);
		_lookPitch = Mathf.Clamp(_lookPitch - look.y, MinLookPitch, MaxLookPitch);
		Head.localRotation = Quaternion.Euler(_lookPitch, 0.0f, 0.0f);

		// Focused terminal
		Terminal closestTerminalWithAimAssist = null;
		float closestTerminalDistSqr = float.PositiveInfinity;
		Vector3 eyesToClosestTerminal = Vector3.zero;
		Terminal focusedTerminal = null;
		IEnumerable<Terminal> terminalsWithinSight = Level.Instance.GetTerminals(DimensionUtils.GetDimension(this));

		foreach (Terminal terminal in terminalsWithinSight)
		{
			Vector3 eyesToTerminal = terminal.transform.position - Eyes.position;

			// Among terminals in the player's dimension and inside the view cone, the one with the
			// smallest squared distance wins.
			if (Vector3.Angle(eyesToTerminal, Eyes.forward) > MaxTerminalFocusToAngle)
			{
				continue;
			}

			float distSqr = eyesToTerminal.sqrMagnitude;

			if (distSqr < closestTerminalDistSqr)
			{
				closestTerminalWithAimAssist = terminal;
				closestTerminalDistSqr = distSqr;
				eyesToClosestTerminal = eyesToTerminal;
			}
		}

		// Focus also needs the body on a tile, at least 0.3 s since focus was last lost, and a
		// distance within MaxTerminalFocusDistance.
		if (closestTerminalWithAimAssist != null && _currentTile != null && Time.time - _terminalFocusLostTime > 0.30f && closestTerminalDistSqr <= MaxTerminalFocusDistance * MaxTerminalFocusDistance)
		{
			// Angle between the terminal's forward and the direction from the terminal to the
			// eyes. Terminals within the near distance use the separate near angle limit.
			float facingAngle = Vector3.Angle(-eyesToClosestTerminal, closestTerminalWithAimAssist.transform.forward);

			if (closestTerminalDistSqr <= MaxNearTerminalFocusDistance * MaxNearTerminalFocusDistance)
			{
				if (facingAngle <= MaxNearTerminalFocusFromAngle)
				{
					focusedTerminal = closestTerminalWithAimAssist;
				}
			}
			else if (facingAngle <= MaxTerminalFocusFromAngle)
			{
				focusedTerminal = closestTerminalWithAimAssist;
			}
		}

		bool isTerminalObscured = false;
		// Casts from the camera toward the nearest candidate on the camera's dimension layer. Any
		// hit that is not part of the focused terminal cancels focus.
		RaycastHit[] rayHits = Physics.RaycastAll(Camera.main.transform.position, eyesToClosestTerminal.normalized, eyesToClosestTerminal.magnitude, 1 << DimensionUtils.DimensionToLayer(DimensionUtils.GetDimension(Camera.main)));

		foreach (RaycastHit rayHit in rayHits)
		{
			if (rayHit.collider.GetComponentInParent<Terminal>() == focusedTerminal)
			{
				continue;
			}

			isTerminalObscured = true;
			break;
		}

		if (isTerminalObscured)
		{
			focusedTerminal = null;
		}

		if (_focusedTerminal != focusedTerminal)
		{
			if (_focusedTerminal != null)
			{
				_focusedTerminal.IsFocused = false;

				// The cooldown starts only when focus drops to nothing, not when it moves straight
				// to another terminal.
				if (focusedTerminal == null)
				{
					_terminalFocusLostTime = Time.time;
				}
			}

			_focusedTerminal = focusedTerminal;

			if (_focusedTerminal != null)
			{
				_focusedTerminal.IsFocused = true;
			}
		}
	}

	void UpdateMovement()
	{
		if (!_hasMoveControl)
		{
			return;
		}

		// Works in local space, so the body's own up axis, which tracks the ground, keeps its
		// vertical velocity untouched.
		Vector3 velocity = transform.InverseTransformDirection(rigidbody.velocity);
		Vector3 planarVelocity = new Vector3(velocity.x, 0.0f, velocity.z);
		Vector3 input = Controls.Movement;

		if (_batMode)
		{
			input.x = -input.x;
		}

		// The test uses raw input; the bat-mode flip only changes the direction applied.
		if (Controls.Movement != Vector3.zero)
		{
			// Accelerate in the direction of movement input.
			if (IsGrounded)
			{
				if (Controls.IsDrunk)
				{
					planarVelocity += input * DrunkGroundAcceleration * Time.deltaTime;
				}
				else
				{
					planarVelocity += input * GroundAcceleration * Time.deltaTime;
				}

				float planarSpeedSqr = planarVelocity.sqrMagnitude;

				// Acceleration is added first, then the result is clamped to the speed cap, so
				// holding input at the cap keeps the speed steady.
				if (planarSpeedSqr > MaxGroundSpeed * MaxGroundSpeed)
				{
					planarVelocity = planarVelocity.normalized * MaxGroundSpeed;
				}
			}
			else
			{
				planarVelocity += input * AirAcceleration * Time.deltaTime;
				float planarSpeedSqr = planarVelocity.sqrMagnitude;

				if (planarSpeedSqr > MaxAirSpeed * MaxAirSpeed)
				{
					planarVelocity = planarVelocity.normalized * MaxAirSpeed;
				}
			}
		}
		else if (IsGrounded)
		{
			// Decelerate when reaching the ground with no movement keys pressed.
			float planarSpeed = planarVelocity.magnitude;
			float deceleration = Controls.IsDrunk ? DrunkGroundDeceleration : GroundDeceleration;
			// At speed 3, deceleration 20 and a 0.02 s frame, speed becomes 2.6. Below
			// StoppingSpeed it becomes zero instead.
			float decelSpeed = Mathf.Max(0.0f, planarSpeed - deceleration * Time.deltaTime);

			if (decelSpeed > StoppingSpeed)
			{
				planarVelocity = planarVelocity * decelSpeed / planarSpeed;
			}
			else
			{
				planarVelocity = Vector3.zero;
			}
		}

		// After an auto jump with no input and ground within 1 unit below, horizontal speed is
		// eased toward zero.
		if (!IsGrounded && _gameplayConfig.AutoJump && _wasLastJumpAuto && _nearGround && input == Vector3.zero)
		{
			planarVelocity = Vector3.Lerp(planarVelocity, Vector3.zero, Time.deltaTime * AutoJumpStopStrength);
		}

		// The original local vertical velocity is kept, so gravity and jumps are not overwritten.
		rigidbody.velocity = transform.TransformDirection(new Vector3(planarVelocity.x, velocity.y, planarVelocity.z));
	}

	void UpdateActions()
	{
		if (!_hasActionControl)
		{
			return;
		}

		// Jump.
		if (!_isJumping && !_isBoosting)
		{
			// The Speedrunner setting drops the grace limit, so any non-jumping airborne moment
			// accepts a jump.
			if (_airTime < GroundlessJumpGracePeriod || _gameplayConfig.Speedrunner)
			{
				if (Controls.Jumped)
				{
					Jump(false);
				}
			}
		}

		// Terminals activate only while grounded.
		if (IsGrounded && Controls.Used && _focusedTerminal != null)
		{
			_focusedTerminal.Activate(false);
		}
	}

	void Jump(bool isAuto)
	{
		_wasLastJumpAuto = isAuto;
		_isJumping = true;
		// Lifts the body past the standing threshold along the ground normal. Mid-air the normal
		// is zero, so there is no lift.
		transform.position += _groundNormal * _maxOnGroundHitDistance;
		_ground = null;
		_groundPoint = Vector3.zero;
		_groundNormal = Vector3.zero;
		_currentTile = null;
		// UpdateGroundInfo skips raycasts for 0.2 s after this, so the body is not re-grounded on
		// the way up.
		_lastJumpTime = Time.time;
		Vector3 velocity = transform.InverseTransformDirection(rigidbody.velocity);
		velocity.x *= JumpLateralSpeedScale;
		velocity.z *= JumpLateralSpeedScale;
		velocity.y = JumpVerticalSpeed;
		PlayJumpEffects();
		rigidbody.velocity = transform.TransformDirection(velocity);
	}

	void UpdateGroundAlignment()
	{
		if (_currentTile != null)
		{
			Vector3 targetGroundNormal = _groundNormal;
			Vector3 targetGroundPoint = _groundPoint;

			// Turn slightly towards the normal of the ground.
			float angle = Vector3.Angle(transform.up, targetGroundNormal);

			if (angle > 0.0f && angle < 45.0f)
			{
				// Turns at least a fraction inversely tied to the angle. At 5 degrees the minimum
				// is 0.05, but a 0.02 s frame at rate 10 gives 0.2, which wins. Below 0.21 degrees
				// it snaps to the normal, and from 45 degrees up it does not turn at all.
				float minRate = 0.25f / angle;
				Vector3 groundNormal = angle > 0.21f ? Vector3.Lerp(transform.up, targetGroundNormal, Mathf.Max(minRate, Time.deltaTime * GroundAlignmentRate)) : targetGroundNormal;
				transform.rotation = Quaternion.FromToRotation(transform.up, groundNormal) * transform.rotation;
			}

			// Stick to the ground.
			Vector3 elevatedGroundPoint = targetGroundPoint + transform.up * (_halfHeight - _tilePenetration);
			// Target is the center height above the ground point, minus the allowed penetration.
			// Only a fraction of the gap is closed each frame.
			Vector3 correctionVector = (elevatedGroundPoint - transform.position) * Time.deltaTime * GroundAlignmentRate;

			if (!Controls.Jumped)
			{
				// Without a jump press, correction is kept along the up axis, so it does not fight
				// horizontal movement.
				correctionVector = Vector3.Project(correctionVector, transform.up);
			}

			// Squared length 0.001 means about 0.03 units; smaller corrections are skipped.
			if (correctionVector.sqrMagnitude > 0.001f)
			{
				transform.position += correctionVector;
			}
		}
	}

	void UpdateAnimations()
	{
		if (IsGrounded && _hasMoveControl && Controls.Movement != Vector3.zero)
		{
			// _isHeadBobbing records that a walk clip was started, so crossfades happen only when
			// walking starts or stops. The config is read only at that moment.
			if (!_isHeadBobbing)
			{
				_isHeadBobbing = true;

				if (_gameplayConfig.HeadBobbing)
				{
					animation.CrossFade("player_walking", 0.35f);
				}
				else
				{
					animation.CrossFade("player_smooth_walking", 0.35f);
				}
			}
		}
		else if (_isHeadBobbing)
		{
			_isHeadBobbing = false;
			animation.CrossFade("player_idle", 0.35f);
		}
	}

	void UpdateTimes()
	{
		// Timers only run while Alive. During spawn, despawn and death they all stay zero.
		if (_lifeState == PlayerLifeState.Alive)
		{
			if (Controls.Movement != Vector3.zero)
			{
				// Movement time resets as soon as input stops, so auto jump needs unbroken
				// walking.
				_moveTime += Time.deltaTime;
			}
			else
			{
				_moveTime = 0.0f;
			}

			if (IsGrounded)
			{
				_groundTime += Time.deltaTime;
				_airTime = 0.0f;
			}
			else
			{
				_airTime += Time.deltaTime;
				_groundTime = 0.0f;
			}

			if (_isBoosting)
			{
				_noBoostTime = 0.0f;
			}
			else
			{
				_noBoostTime += Time.deltaTime;
				_boostTime = 0.0f;
			}
		}
		else
		{
			_airTime = 0.0f;
			_groundTime = 0.0f;
			_noBoostTime = 0.0f;
			_boostTime = 0.0f;
		}
	}

	void OnCollisionEnter(Collision collision)
	{
		// Hitting anything but the booster's collider after 0.2 s of boost ends the boost;
		// _booster is set while _isBoosting is true.
		if (_isBoosting && _boostTime > 0.2f && collision.collider != _booster.collider)
		{
			StopBoosting();

			// The thud plays only when the first contact normal is nearly perpendicular to the
			// body's up, with an absolute local Y of 0.2 or less, as for a wall.
			if (Mathf.Abs(transform.InverseTransformDirection(collision.contacts[0].normal).y) <= 0.2f)
			{
				AudioSource.PlayClipAtPoint(ThudSound, collision.contacts[0].point);
			}
		}
	}
}
