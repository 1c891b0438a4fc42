using UnityEngine;
using System.Collections;

/// <summary>
/// A glowing-orb effect.
/// </summary>
public class Pulse : MonoBehaviour
{

	#region Constants

	/// <summary>
	/// Units per second; Wire carries a pulse at this speed times the wire's PulseSpeedFactor.
	/// </summary>
	public const float Speed = 11.0f;
	public const float MinZigZagInterval = 0.01f;
	public const float MaxZigZagInterval = 0.04f;
	public const float MaxZigZagDistance = 0.4f;

	#endregion


	#region Fields

	public Transform Spark;
	
	[System.NonSerialized]
	public Terminal SourceTerminal;
	
	/// <summary>
	/// Shared by every pulse; nothing here reads or writes it.
	/// </summary>
	public static int Generation;
	
	private Vector3 _prevPosition;

	#endregion


	#region Unity messages

	private void Start()
	{
		_prevPosition = transform.position;
		
		// detach spark so it can move independently
		Spark.SetParent( null );
		// Started by name so it can be stopped by the same string.
		StartCoroutine( "ZigZagAsync" );
	}
	
	private IEnumerator ZigZagAsync()
	{
		while ( true )
		{
			// Ends the loop once the detached spark object is destroyed.
			if ( Spark == null )
			{
				yield break;
			}
			
			// jitter spark around the pulse
			var zigZagOffset = Random.insideUnitCircle * MaxZigZagDistance;
			// The offset lies in the pulse's local XY plane, so the jitter stays across the
			// direction it faces.
			Spark.position = transform.TransformPoint( zigZagOffset );
			
			yield return new WaitForSeconds( Random.Range( MinZigZagInterval, MaxZigZagInterval ) );
		}
	}
	
	private void LateUpdate()
	{
		// face the direction of movement
		var movement = transform.position - _prevPosition;
		// LookAt with a zero direction has no defined facing, so a stationary frame keeps the last
		// rotation.
		if ( movement != Vector3.zero )
		{
			transform.LookAt( transform.position + movement );
		}
		
		_prevPosition = transform.position;
	}
	
	private void OnDestroy()
	{
		// The pulse removes itself from Terminal's dispatch record before it goes away.
		Terminal.UnregisterDispatch( this, false );
		
		if ( Spark != null )
		{
			// The spark is detached and survives the pulse; it is left at the pulse's final
			// position.
			Spark.position = transform.position;
		}
	}

	#endregion

}
