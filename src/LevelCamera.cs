using UnityEngine;

/// <summary>
/// Sits on the main camera and, while a level runs, looks through the player's eyes, showing the
/// neutral layers and the player's dimension against that dimension's background colour.
/// </summary>
public class LevelCamera : MonoBehaviour
{
	public LayerMask NeutralCullingMask;
	public Color PositiveBackgroundColor;
	public Color NegativeBackgroundColor;

	private static LevelCamera _instance;

	public static LevelCamera Instance
	{
		get
		{
			return _instance;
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

	void LateUpdate()
	{
		Player player = Player.Instance;

		if(player == null)
			return;

		transform.position = player.Eyes.position;
		transform.rotation = player.Eyes.rotation;

		Dimension dimension = player.GetDimension();
		this.SetDimension(dimension);
		camera.cullingMask = NeutralCullingMask | (1 << DimensionUtils.DimensionToLayer(dimension));
		camera.backgroundColor = dimension == Dimension.Negative ? NegativeBackgroundColor : PositiveBackgroundColor;
	}

	void OnAdvancedVideoConfigApplied(GameAdvancedVideoConfig advancedVideoConfig)
	{
		camera.fieldOfView = advancedVideoConfig.FieldOfView;
	}
}
