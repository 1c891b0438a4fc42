/*
 * Renders the opposite dimension through a disk, and moves objects that pass through the disk into
 * that dimension. Start makes a copy of the camera under the main camera. That camera draws the
 * neutral layers plus the opposite dimension's layer into a texture, and the material reads it as
 * _TargetTex. Each LateUpdate checks every crosser listed by Level. If a crosser enters the disk
 * from the front, its collisions with the disk and barriers are switched off. If it then moves
 * behind the plane while still tracked, its dimension is swapped and Crossed is raised. Last, the
 * camera is shown only while the viewer is on the front side.
 */
using UnityEngine;
using System.Collections.Generic;

public class Rift : MonoBehaviour
{

    #region Events
	
	/// <summary>
	/// Raised with the rift, the crosser and the from and to dimensions, only when a tracked
	/// crosser that CanCross ends up behind the plane.
	/// </summary>
	public event RiftCrossedHandler Crossed;
	
	#endregion
	

	#region Constants
	
    /// <summary>
    /// Compared in the rift's local space, so the transform's scale changes the real size.
    /// </summary>
    public const float Radius = 1.0f;
	
	#endregion
	

    #region Properties
	
	public Collider DiskCollider;
	public Collider[] AdditionalBarriers;
	
	public Camera RiftCamera
	{
		get
		{
			return _riftCamera;
		}
	}
	
	public float DistanceToCamera
	{
		get
		{
			return _distToCamera;
		}
	}
	
	#endregion


	#region Fields

	private Camera                              _riftCamera;
    /// <summary>
    /// Crossers that entered from the front; while a crosser is in this set, collisions with the
    /// disk and barriers are ignored for it.
    /// </summary>
    private HashSet<RiftCrosser>                _potentialCrossers;
    private bool                                _isVisible;
	private float								_distToCamera;
	/// <summary>
	/// The first LateUpdate skips toggling the camera, so its prefab enabled state lasts one frame.
	/// </summary>
	private bool								_firstTime;

	#endregion


    #region Unity messages

    private void Awake()
    {
        _potentialCrossers = new HashSet<RiftCrosser>();
		_firstTime = true;
    }

    private void OnDestroy()
    {
        // The camera's object stays parented under the main camera, and its render texture is not
        // garbage collected, so both are destroyed here.
        if ( _riftCamera != null )
        {
            Destroy( _riftCamera.targetTexture );
            Destroy( _riftCamera.gameObject );
        }
    }
	
    private void Start()
    {
		// rift camera
		var riftCameraPrefab = Resources.Load< GameObject >( "rift_camera" );
        var riftCameraObject = ( Instantiate( riftCameraPrefab ) as GameObject );
        riftCameraObject.name = riftCameraPrefab.name;
        
		riftCameraObject.transform.position = Camera.main.transform.position;
		riftCameraObject.transform.rotation = Camera.main.transform.rotation;
        // Position and rotation are copied first, so after parenting the rift camera sits exactly
        // on the main camera and follows it.
        riftCameraObject.transform.SetParent( Camera.main.transform );
        _riftCamera = riftCameraObject.GetComponent< Camera >();
		_riftCamera.nearClipPlane = Camera.main.nearClipPlane;
		_riftCamera.farClipPlane = Camera.main.farClipPlane;
		
		CreateTargetTexture();
		
		// The rift shows the dimension it is not in: neutral layers plus the opposite dimension's
		// layer.
		_riftCamera.cullingMask = LevelCamera.Instance.NeutralCullingMask
			| ( 1 << DimensionUtils.DimensionToLayer( DimensionUtils.GetOppositeDimension( DimensionUtils.GetDimension( this ) ) ) );
		
		if ( DimensionUtils.GetDimension( this ) == Dimension.Positive )
		{
			_riftCamera.backgroundColor = LevelCamera.Instance.NegativeBackgroundColor;
		}
		else
		{
			_riftCamera.backgroundColor = LevelCamera.Instance.PositiveBackgroundColor;
		}
    }
	
	private void CreateTargetTexture()
	{
		// target texture
		if ( _riftCamera != null )
		{
			// The old texture is destroyed before a new one replaces it, because each config
			// change calls this method again.
			if ( _riftCamera.targetTexture != null )
			{
				Destroy( _riftCamera.targetTexture );
			}
			
			var resolution = Game.Instance.Config.Video.Resolution;			
	        _riftCamera.targetTexture = new RenderTexture( resolution.width, resolution.height, 24, RenderTextureFormat.ARGB32 );
			_riftCamera.targetTexture.filterMode = FilterMode.Point;
			// QualitySettings.antiAliasing can be 0, but a render texture needs at least 1 sample.
			_riftCamera.targetTexture.antiAliasing = Mathf.Max( 1, QualitySettings.antiAliasing );
	        renderer.material.SetTexture( "_TargetTex", _riftCamera.targetTexture );
		}
	}

    private void LateUpdate()
    {
        var currentCrossers = Level.Instance.RiftCrossers;
        foreach ( var crosser in currentCrossers )
        {
            // Front means local z >= 0. Inside uses the full sphere of Radius, not only the disk's
            // plane.
            var localPos = transform.InverseTransformPoint( crosser.transform.position );
            var inFront = ( 0.0f <= localPos.z );
            var inside = ( localPos.sqrMagnitude < ( Radius * Radius ) );
			var crosserCollider = crosser.collider;
			var playerCollider = Player.Instance.collider;

            // check if the crosser is no longer in the rift
            if ( !inside && _potentialCrossers.Contains( crosser ) )
            {
                _potentialCrossers.Remove( crosser );
				
				// allow collision with rift
				if ( crosserCollider != null )
				{
	                Physics.IgnoreCollision( crosserCollider, DiskCollider, false );
					
					for ( int i = 0; i < AdditionalBarriers.Length; ++i )
					{
	                	Physics.IgnoreCollision( crosserCollider, AdditionalBarriers[ i ], false );
					}
	                
					// The player also keeps its own list of ignored ground objects, and it must
					// match the physics ignores.
					if ( crosserCollider == playerCollider )
					{
						Player.Instance.RemoveIgnoredGroundObject( DiskCollider );
	                	
						for ( int i = 0; i < AdditionalBarriers.Length; ++i )
						{
							Player.Instance.RemoveIgnoredGroundObject( AdditionalBarriers[ i ] );
						}
					}
				}
            }
            
            // if the crosser has crossed the rift plane
            if ( inFront )
            {
				// if the crosser is inside the rift, disable collisions with the rift disk
                if ( inside && !_potentialCrossers.Contains( crosser ) )
                {
                    _potentialCrossers.Add( crosser );
					
					if ( crosserCollider != null )
					{
						// disable collision with rift
	                    Physics.IgnoreCollision( crosserCollider, DiskCollider, true );
						
						for ( int i = 0; i < AdditionalBarriers.Length; ++i )
						{
	                    	Physics.IgnoreCollision( crosserCollider, AdditionalBarriers[ i ], true );
						}
						
						if ( crosserCollider == playerCollider )
						{
							Player.Instance.AddIgnoredGroundObject( DiskCollider );
							
							for ( int i = 0; i < AdditionalBarriers.Length; ++i )
							{
								Player.Instance.AddIgnoredGroundObject( AdditionalBarriers[ i ] );
							}
						}
					}
                }
            }
            // if the crosser has completed the cross operation
            else
            {
                // The crosser is behind the plane. It swaps only if it was tracked, for example
                // z=0.3 inside one frame and z=-0.1 the next. Tracking and collisions are reset in
                // either case.
                if ( crosser.CanCross )
				{
    				if ( _potentialCrossers.Contains( crosser ) )
                    {
						// swap dimension of crosser
						var fromDimension = DimensionUtils.GetDimension( this );
						var toDimension = DimensionUtils.GetOppositeDimension( fromDimension );
						DimensionUtils.SetDimension( crosser, toDimension, true );
		
						// notify listeners of crosser event
						if ( Crossed != null )
						{
							Crossed( this, crosser, fromDimension, toDimension );
						}
                    }
				}	
				
				_potentialCrossers.Remove( crosser );
				
				// re-enable collision with rift
				if ( crosserCollider != null )
				{
                	Physics.IgnoreCollision( crosserCollider, DiskCollider, false );
					
					for ( int i = 0; i < AdditionalBarriers.Length; ++i )
					{
						Physics.IgnoreCollision( crosserCollider, AdditionalBarriers[ i ], false );
					}
					
					if ( crosserCollider == playerCollider )
					{
						Player.Instance.RemoveIgnoredGroundObject( DiskCollider );
						
						for ( int i = 0; i < AdditionalBarriers.Length; ++i )
						{
							Player.Instance.RemoveIgnoredGroundObject( AdditionalBarriers[ i ] );
						}
					}
				}
            }
        }
		
		// should we draw the camera
		var dist = _riftCamera.transform.position - transform.position;
		// A positive dot means the viewer is on the rift's front side.
		var dot = Vector3.Dot( dist, transform.forward );
		if ( !_firstTime )
		{
			_riftCamera.enabled = ( dot > 0.0f );
			renderer.enabled = _riftCamera.enabled;
		}
		
		// Stores the distance; CompareTo uses it to sort rifts farthest first.
		_distToCamera = dist.magnitude;
		
		if ( _riftCamera.enabled )
		{
			_riftCamera.fieldOfView = Camera.main.fieldOfView;
			// Reset before the oblique matrix is built, so that matrices from earlier frames don't
			// stack up.
			_riftCamera.ResetProjectionMatrix();
			
			// Builds a clip plane facing the same way as the rift, offset by 0.01 from the
			// distance to the rift. It negates the normal's x and y for the camera-space form that
			// CalculateObliqueMatrix takes. Below 0.02 there is no room for that offset.
			if ( dot > 0.02f )
			{
			    var localPlane = new Plane( _riftCamera.transform.InverseTransformDirection( transform.forward ), -( dot - 0.01f ) );
			    var localPlaneVector = new Vector4( -localPlane.normal.x, -localPlane.normal.y, localPlane.normal.z, localPlane.distance );
			    _riftCamera.projectionMatrix = _riftCamera.CalculateObliqueMatrix( localPlaneVector );
			}
		}
				
		_firstTime = false;
    }
    
    #endregion


    #region Event handlers

	/// <summary>
	/// Resolution changes need a texture of the new size.
	/// </summary>
	private void OnVideoConfigApplied( GameVideoConfig videoConfig )
	{
		// resize target texture
		CreateTargetTexture();
	}
	
	private void OnAdvancedVideoConfigApplied( GameAdvancedVideoConfig advancedVideoConfig )
	{
		// re-create target texture to apply anisotropic filtering
		CreateTargetTexture();
	}
	
	#endregion
	

	#region IComparable

	/// <summary>
	/// The comparison is reversed, so farther rifts sort first. For example, a rift at distance 5
	/// comes before one at 3.
	/// </summary>
	public int CompareTo( object other )
	{
		return ( other as Rift )._distToCamera.CompareTo( _distToCamera );
	}
	
	#endregion

}
