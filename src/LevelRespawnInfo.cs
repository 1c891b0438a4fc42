/*
 * Snapshot of level state for respawning: the player's pose and dimension, counters, and movable
 * poses and track states keyed by object reference. The dictionaries start empty rather than null.
 */
using System.Collections.Generic;

using UnityEngine;

public class LevelRespawnInfo
{
    public Vector3 PlayerPosition;
    public Quaternion PlayerRotation;
    public Dimension PlayerDimension;
    public int NumBoosts;
    public int NumTerminalActivations;
    public int NumRiftCrossings;
    public Dictionary<Transform, Vector3> MovablePositions = new Dictionary<Transform, Vector3>();
    public Dictionary<Transform, Quaternion> MovableRotations = new Dictionary<Transform, Quaternion>();
    public Dictionary<ScriptedTrack, ScriptedTrackState> ScriptedTrackStates = new Dictionary<ScriptedTrack, ScriptedTrackState>();
}
