using UnityEngine;

/// <summary>
/// Sits on the main camera and eases a ratio toward the camera's dimension: 1 for Positive, 0 for
/// Negative. The HUD vignette and other ambient effects blend by it.
/// </summary>
public class DimensionalAmbience : MonoBehaviour
{
	public float TransitionRate = 4.0f;

	private static DimensionalAmbience _instance;
	private float _ratio = 1.0f;

	public static DimensionalAmbience Instance
	{
		get
		{
			return _instance;
		}
	}

	public float RatioSmoothedDimension
	{
		get
		{
			return _ratio;
		}
	}

	void Awake()
	{
		_instance = this;
	}

	void OnDestroy()
	{
		if(_instance == this)
			_instance = null;
	}

	void Update()
	{
		Dimension dimension = Camera.main.GetDimension();

		if(dimension != Dimension.None)
			_ratio = Mathf.Lerp(_ratio, DimensionToRatio(dimension), Time.deltaTime * TransitionRate);
	}

	public void SnapToDimension(Dimension dimension)
	{
		if(dimension != Dimension.None)
			_ratio = DimensionToRatio(dimension);
	}

	static float DimensionToRatio(Dimension dimension)
	{
		return dimension == Dimension.Positive ? 1.0f : 0.0f;
	}
}
