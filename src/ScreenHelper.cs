/*
 * Returns the screen's supported resolutions sorted by pixel count, smallest first. Sizes with
 * equal area, such as 1600x900 and 1440x1000, have no fixed order between them.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScreenHelper : MonoBehaviour
{

	public static Resolution[] ValidResolutions
	{
		get
		{
			var resolutions = new List< Resolution >( Screen.resolutions );
			resolutions.Sort( CompareResolutions );
			return resolutions.ToArray();
		}
	}

	private static int CompareResolutions( Resolution a, Resolution b )
	{
		return ( a.width * a.height ).CompareTo( b.width * b.height );
	}

}
