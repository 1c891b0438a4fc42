/*
 * Snaps a transform by putting its position through GetIntegerCopy in half units and its rotation
 * in 90-degree units.
 */
using UnityEngine;

public static class GameObjectUtils
{
	public static void SnapToGrid(this Transform t, bool snapPosition = true, bool snapRotation = true)
	{
		if (snapPosition)
		{
			t.localPosition = (t.localPosition * 2).GetIntegerCopy() / 2;
		}
		
		if (snapRotation)
		{
			t.rotation = Quaternion.Euler((t.rotation.eulerAngles / 90).GetIntegerCopy() * 90);
		}
	}
}
