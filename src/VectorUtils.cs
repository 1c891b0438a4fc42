/*
 * Rounds each component of a Vector3 to the nearest whole number.
 */
using UnityEngine;

public static class VectorUtils {
	public static Vector3 GetIntegerCopy(this Vector3 v) {
		return new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z));
	}
}
