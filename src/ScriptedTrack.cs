using UnityEngine;

/// <summary>
/// An object that runs along a scripted path. Its running state can be saved and restored, so a
/// respawn puts it back where it was.
/// </summary>
public class ScriptedTrack : MonoBehaviour
{
	private ScriptedTrackState _state = new ScriptedTrackState();

	void Awake()
	{
		_state.PreOperationPosition = transform.position;
		_state.PreOperationRotation = transform.rotation;
	}

	/// <summary>
	/// A copy, so later changes to the track don't reach it.
	/// </summary>
	public ScriptedTrackState GetCurrentState()
	{
		return Copy(_state);
	}

	public void RestoreState(ScriptedTrackState state)
	{
		_state = Copy(state);
		transform.position = _state.PreOperationPosition;
		transform.rotation = _state.PreOperationRotation;
	}

	static ScriptedTrackState Copy(ScriptedTrackState state)
	{
		return new ScriptedTrackState
		{
			PreOperationPosition = state.PreOperationPosition,
			PreOperationRotation = state.PreOperationRotation,
			WaypointIndex = state.WaypointIndex,
			OperationIndex = state.OperationIndex,
			OperationTime = state.OperationTime
		};
	}
}
