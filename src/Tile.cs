using UnityEngine;

/// <summary>
/// A walkable tile. The player can stand on either face; the safe point for respawns is the tile's
/// centre.
/// </summary>
public class Tile : MonoBehaviour, IWalkableSurface
{
	public TileShape Shape;

	/// <summary>
	/// How far from the centre, in local x and z, a point still counts as safe.
	/// </summary>
	public float SafeRegionMargin = 0.25f;

	public Vector3 SafePoint
	{
		get
		{
			return transform.position;
		}
	}

	/// <summary>
	/// Boosters throw the player off, so they are never a safe place to respawn.
	/// </summary>
	public bool IsSafe
	{
		get
		{
			return Shape != TileShape.Booster;
		}
	}

	public bool IsInSafeRegion(Vector3 point)
	{
		Vector3 localPoint = transform.InverseTransformPoint(point);

		return Mathf.Abs(localPoint.x) <= SafeRegionMargin && Mathf.Abs(localPoint.z) <= SafeRegionMargin;
	}

	/// <summary>
	/// Leaves the point and walkable as they are, and snaps the normal to the face it is nearer.
	/// </summary>
	public void GetWalkingParameters(ref Vector3 point, ref Vector3 normal, ref bool walkable)
	{
		normal = Vector3.Dot(normal, transform.up) >= 0.0f ? transform.up : -transform.up;
	}
}
