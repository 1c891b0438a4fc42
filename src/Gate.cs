/*
 * Holds one Rift per Dimension and returns null for any other Dimension value.
 */
using UnityEngine;

public class Gate : MonoBehaviour
{
	public Rift PositiveRift;
	
	public Rift NegativeRift;

	public Rift GetRift(Dimension dimension)
	{
		if (dimension == Dimension.Positive)
		{
			return PositiveRift;
		}
		else if (dimension == Dimension.Negative)
		{
			return NegativeRift;
		}

		return null;
	}
}
