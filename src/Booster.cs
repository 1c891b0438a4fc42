using UnityEngine;
using System;

/// <summary>
/// Sits on a booster tile and throws the player that steps on it along an arc that comes back to its
/// start height TargetDistance further along its forward.
/// </summary>
public class Booster : MonoBehaviour
{
	/// <summary>
	/// The forward speed of the throw, the one Player assumes for its estimates.
	/// </summary>
	const float _speed = 6.5f;

	public float TargetDistance = 5.0f;

	private Tile _tile;

	public event BoosterUsedHandler Used;

	void Awake()
	{
		_tile = GetComponent<Tile>();
	}

	/// <summary>
	/// The position along the arc, for the time since the throw began.
	/// </summary>
	public Func<float, Vector3> GetCurrentTrajectoryFunction()
	{
		Vector3 start = transform.position;
		Vector3 forward = transform.forward;
		Vector3 up = transform.up;
		float gravity = Level.Instance.GravityMagnitude;
		// The rise that brings the throw back to the start height after TargetDistance.
		float verticalSpeed = gravity * (TargetDistance / _speed) / 2.0f;

		return t => start + forward * (_speed * t) + up * (verticalSpeed * t - 0.5f * gravity * t * t);
	}

	void Update()
	{
		Player player = Player.Instance;

		if(player != null && _tile != null && !player.IsBoosting && player.CurrentTile == _tile)
		{
			player.Boost(this, GetCurrentTrajectoryFunction());

			if(Used != null)
				Used(this);
		}
	}
}
