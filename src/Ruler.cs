using UnityEngine;
using System.Collections.Generic;

public class Ruler : MonoBehaviour
{

	#region Members

	/// <summary>
	/// The window of recent frame times, in seconds, kept by Update.
	/// </summary>
	private const float				_maxBumpSpeedSmoothingTime = 0.2f;
	
	public float					RingRadius;
	public float					RingThickness;
	public int						NumTickers;
	public float					TickerWidth;
	public float					MinTickerHeight;
	public float					MaxTickerHeight;
	public float					BumpWidth;
	
	public float					BumpTrackingStrength;
	public float					BumpAxialBias;
	public float					BumpPolarityBias;
	public float					BumpSpeedScaleGain;
	
	private Vector3					_bumpDirection;
	private float					_bumpSpeed;
	private List< float >			_deltaTimes;
	private float					_bumpSpeedSmoothingTime;

	#endregion
	

	#region Properties

	public Vector3 BumpDirection
	{
		get
		{
			return _bumpDirection;
		}
	}
	
	public float BumpSpeedScale
	{
		get
		{
			// With a gain of 0.01 and a speed of 90, the scale is 1.9.
			return 1.0f + ( _bumpSpeed * BumpSpeedScaleGain );
		}
	}
	
	#endregion


	#region Unity messages

	private void Awake()
	{
		_deltaTimes = new List< float >();
	}

	private void Start()
	{
		_bumpDirection = Camera.main.transform.forward;
	}

	private void Update()
	{
		// don't move bump while game is paused
		if ( Time.timeScale == 0.0f )
		{
			return;
		}

		var cameraTransform = Camera.main.transform;

		// smooth delta time for calculating interpolation of bump direction and speed towards the current speed estimate over a certain number of seconds
		_deltaTimes.Add( Time.deltaTime );
		_bumpSpeedSmoothingTime += Time.deltaTime;
		// At least one frame time is always kept, so one long frame can exceed the window.
		while ( _bumpSpeedSmoothingTime > _maxBumpSpeedSmoothingTime && _deltaTimes.Count > 1 )
		{
			_bumpSpeedSmoothingTime -= _deltaTimes[ 0 ];
			_deltaTimes.RemoveAt( 0 );
		}
		
		// estimate bump movement speed in degrees per second
		_bumpSpeed = Vector3.Angle( _bumpDirection, cameraTransform.forward ) * 120.0f;

		// interpolate bump direction towards new direction based on time delta
		_bumpDirection = Vector3.Slerp( _bumpDirection, cameraTransform.forward, Time.deltaTime * BumpTrackingStrength );
	}

	#endregion

}
