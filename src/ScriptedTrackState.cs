/*
 * A serializable record of a pose before an operation, plus waypoint index, operation index and
 * time.
 */
using UnityEngine;

[System.Serializable]
public class ScriptedTrackState
{

	public Vector3							PreOperationPosition;
	public Quaternion						PreOperationRotation;
	public int								WaypointIndex;
	public int								OperationIndex;
	public float							OperationTime;

}
