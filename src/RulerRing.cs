using UnityEngine;

public class RulerRing : MonoBehaviour
{

	#region Members

	public Ruler				Ruler;
	public MeshFilter			PositiveImage;
	public MeshFilter			NegativeImage;
	
	private Mesh				_mesh;
	private int					_numRingVertices;
	private int					_numTickerVertices;
	private int					_numRingTriangleVertices;
	private int					_numTickerTriangleVertices;
	private Vector3				_bumpDirectionBiasVector;

	#endregion


	#region Unity messages

	private void Awake()
	{
		// calculate bump bias vector based on axial bias
		var axisAbsVector = transform.up;
		axisAbsVector.x = Mathf.Abs( axisAbsVector.x );
		axisAbsVector.y = Mathf.Abs( axisAbsVector.y );
		axisAbsVector.z = Mathf.Abs( axisAbsVector.z );
		// With an axial bias of 1, the component along the ring axis is removed completely; with
		// 0, the bump direction is unchanged.
		_bumpDirectionBiasVector = Vector3.one - ( axisAbsVector * Ruler.BumpAxialBias );

		CreateMesh();
	}

	private void OnDestroy()
	{
		DestroyMesh();
	}

	#endregion


	#region Functions

	private void CreateMesh()
	{
		// initialize mesh
		_mesh = new Mesh();
		_mesh.MarkDynamic();
		
		// allocate vertex data
		var vertices = new Vector3[ Ruler.NumTickers * 6 ];
		var triangles = new int[ Ruler.NumTickers * 12 ];
		var uv = new Vector2[ Ruler.NumTickers * 6 ];

		_numRingVertices = Ruler.NumTickers * 2;
		_numTickerVertices = Ruler.NumTickers * 4;
		_numRingTriangleVertices = Ruler.NumTickers * 6;
		_numTickerTriangleVertices = Ruler.NumTickers * 6;
		
		// create ring vertices
		for ( int i = 0; i < _numRingVertices; i += 2 )
		{
			var theta = ( ( float )i / ( float )_numRingVertices ) * Mathf.PI * 2.0f;
			var x = Mathf.Cos( theta ) * Ruler.RingRadius;
			var z = Mathf.Sin( theta ) * Ruler.RingRadius;

			// two ring edge vertices
			vertices[ i ] = new Vector3( x, Ruler.RingThickness / 2.0f, z );
			vertices[ i + 1 ] = new Vector3( x, -Ruler.RingThickness / 2.0f, z );
		}

		// create ring triangles
		for ( int i = 0; i < _numRingTriangleVertices; i += 6 )
		{
			var index = i / 6;
			var vert1 = index * 2;
			var tl = vert1;
			var bl = vert1 + 1;
			// The wrap joins the last ring segment back to the first vertex pair, closing the
			// loop.
			var tr = ( vert1 + 2 ) % ( Ruler.NumTickers * 2 );
			var br = ( vert1 + 3 ) % ( Ruler.NumTickers * 2 );

			// top quad
			triangles[ i ] = tl;
			triangles[ i + 1 ] = bl;
			triangles[ i + 2 ] = tr;

			// bottom quad
			triangles[ i + 3 ] = tr;
			triangles[ i + 4 ] = bl;
			triangles[ i + 5 ] = br;
		}

		// create ticker vertices
		for ( int i = 0; i < _numTickerVertices; i += 4 )
		{
			var theta = ( ( float )i / ( float )_numTickerVertices ) * Mathf.PI * 2.0f;
			// Pulled 0.01 inside the ring so tickers do not fight with the ring surface in depth.
			var center_x = Mathf.Cos( theta ) * ( Ruler.RingRadius - 0.01f );
			var center_z = Mathf.Sin( theta ) * ( Ruler.RingRadius - 0.01f );

			// ticker normal direction based on theta
			var norm_x = Mathf.Cos( theta - ( Mathf.PI / 2.0f ) );
			var norm_z = Mathf.Sin( theta - ( Mathf.PI / 2.0f ) );

			// two sets of two ticker edge vertices
			vertices[ _numRingVertices + i ] = new Vector3( center_x - ( norm_x * Ruler.TickerWidth / 2.0f ), Ruler.MinTickerHeight / 2.0f, center_z - ( norm_z * Ruler.TickerWidth / 2.0f ) );
			vertices[ _numRingVertices + i + 1 ] = new Vector3( center_x + ( norm_x * Ruler.TickerWidth / 2.0f ), Ruler.MinTickerHeight / 2.0f, center_z + ( norm_z * Ruler.TickerWidth / 2.0f ) );
			vertices[ _numRingVertices + i + 2 ] = new Vector3( center_x - ( norm_x * Ruler.TickerWidth / 2.0f ), -Ruler.MinTickerHeight / 2.0f, center_z - ( norm_z * Ruler.TickerWidth / 2.0f ) );
			vertices[ _numRingVertices + i + 3 ] = new Vector3( center_x + ( norm_x * Ruler.TickerWidth / 2.0f ), -Ruler.MinTickerHeight / 2.0f, center_z + ( norm_z * Ruler.TickerWidth / 2.0f ) );
		}
		
		// create ticker triangles
		for ( int i = 0; i < _numTickerTriangleVertices; i += 6 )
		{
			var index = i / 6;
			var vert1 = _numRingVertices + ( index * 4 );
			var tl = vert1;
			var bl = vert1 + 1;
			var tr = vert1 + 2;
			var br = vert1 + 3;

			// top quad
			triangles[ _numRingTriangleVertices + i ] = tl;
			triangles[ _numRingTriangleVertices + i + 1 ] = bl;
			triangles[ _numRingTriangleVertices + i + 2 ] = tr;

			// bottom quad
			triangles[ _numRingTriangleVertices + i + 3 ] = tr;
			triangles[ _numRingTriangleVertices + i + 4 ] = bl;
			triangles[ _numRingTriangleVertices + i + 5 ] = br;
		}

		// assign vertex data to mesh
		_mesh.vertices = vertices;
		_mesh.triangles = triangles;
		_mesh.uv = uv; // not used by the shader
		_mesh.RecalculateBounds();
		_mesh.RecalculateNormals();
		_mesh.Optimize();
		
		// re-assign mesh for UnaffectedByLevel component
		PositiveImage.sharedMesh = _mesh;
		NegativeImage.sharedMesh = _mesh;
	}

	private void DestroyMesh()
	{
		Destroy( _mesh );
	}

	private void Update()
	{
		UpdateMesh();
	}

	private void UpdateMesh()
	{
		// retrieve vertex data back as a local copy, so it can be changed
		var vertices = _mesh.vertices;
		
		// filter bump direction by ring direction vector to emphasize bump in the ring's face; bias to control how much of this is done
		var relativeBumpDirection = Vector3.Scale( Ruler.BumpDirection, _bumpDirectionBiasVector ).normalized;
		
		// calculate dot product between top and bottom vertices, so that bump can be biased to move the ring as one or a pair of tickers at a time
		var dot = Vector3.Dot( relativeBumpDirection, transform.up );
		// Shifts both ends of each ticker up or down together; at 1 the lower end sits on the
		// centre line and the upper end doubles.
		var ticker_z_dir = Mathf.Clamp( dot * Ruler.BumpPolarityBias, -1.0f, 1.0f );
		
		// update tickers
		for ( int i = 0; i < Ruler.NumTickers; ++i )
		{
			var index = _numRingVertices + ( i * 4 );
			var angle = ( ( float )i / ( float )Ruler.NumTickers ) * 360.0f;
			var tickerDirection = Quaternion.AngleAxis( -angle, transform.up ) * transform.right;

			// skip tickers whose direction is axis-aligned
			if ( tickerDirection == VectorUtils.GetIntegerCopy( tickerDirection ) )
			{
				continue;
			}

			// get ticker distance from bump direction
			var dist = Vector3.Angle( tickerDirection, relativeBumpDirection );
	
			// evaluate ticker height with current bump distance
			var height = EvaluateTickerHeight( dist ) / 2.0f;

			// update ticker vertex heights
			vertices[ index ].y = height * ( 1.0f + ticker_z_dir );
			vertices[ index + 1 ].y = height * ( 1.0f + ticker_z_dir );
			vertices[ index + 2 ].y = height * ( -1.0f + ticker_z_dir );
			vertices[ index + 3 ].y = height * ( -1.0f + ticker_z_dir );
		}
		
		// push vertex data back to mesh
		_mesh.vertices = vertices;
		_mesh.RecalculateBounds();
		_mesh.RecalculateNormals();
		_mesh.Optimize();
	}

	private float EvaluateTickerHeight( float theta )
	{
		var bumpFactor = QuadraticWindow( theta, Ruler.BumpWidth );
		// BumpSpeedScale can exceed 1, so a fast camera turn can push tickers beyond
		// MaxTickerHeight.
		var height = Ruler.MinTickerHeight + ( bumpFactor * Ruler.BumpSpeedScale * ( Ruler.MaxTickerHeight - Ruler.MinTickerHeight ) );
		return height;
	}
	
	private float LinearWindow( float x, float a )
	{
		// 1 at x = 0 falling to 0 at x = a and beyond; for a = 30, x = 15 gives 0.5, and squared
		// 0.25.
		return 1.0f - Mathf.Clamp01( x / a );
	}

	private float QuadraticWindow( float x, float a )
	{
		float u = LinearWindow( x, a );
		return ( u * u );
	}

	private float CubicWindow( float x, float a )
	{
		float u = LinearWindow( x, a );
		return ( u * u * u );
	}

	private float QuarticWindow( float x, float a )
	{
		float u = LinearWindow( x, a );
		return ( u * u * u * u );
	}

	private float HanningWindow( float x, float a )
	{
		return ( 0.5f * ( 1.0f + Mathf.Cos( Mathf.PI * Mathf.Clamp01( x / a ) ) ) );
	}
	
	#endregion

}
