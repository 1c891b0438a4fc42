using UnityEngine;

/// <summary>
/// Scenery behind the level that follows the camera: a FarnessFactor of 1 keeps it with the camera,
/// 0 fixes it in the world.
/// </summary>
public class BackgroundObject : MonoBehaviour
{
	public Vector3 Offset;
	public float FarnessFactor = 1.0f;

	void LateUpdate()
	{
		transform.position = Camera.main.transform.position * FarnessFactor + Offset;
	}
}
