using UnityEngine;

/// <summary>
/// An object's dimension is its GameObject's layer: Positive is layer 8, Negative layer 9, and any
/// other layer reads as Dimension.None.
/// </summary>
public static class DimensionUtils
{
	public static Dimension GetDimension(this Component component)
	{
		return GetDimension(component.gameObject);
	}

	public static Dimension GetDimension(this GameObject gameObject)
	{
		if(gameObject.layer == DimensionToLayer(Dimension.Positive))
			return Dimension.Positive;
		if(gameObject.layer == DimensionToLayer(Dimension.Negative))
			return Dimension.Negative;

		return Dimension.None;
	}

	public static void SetDimension(this Component component, Dimension dimension, bool recursive = false)
	{
		SetDimension(component.gameObject, dimension, recursive);
	}

	/// <summary>
	/// Sets the object's layer, and with recursive every descendant's too.
	/// </summary>
	public static void SetDimension(this GameObject gameObject, Dimension dimension, bool recursive = false)
	{
		gameObject.layer = DimensionToLayer(dimension);

		if(recursive)
		{
			foreach(Transform child in gameObject.transform)
				SetDimension(child.gameObject, dimension, true);
		}
	}

	/// <summary>
	/// Any dimension other than Positive or Negative maps to the Default layer, 0.
	/// </summary>
	public static int DimensionToLayer(Dimension dimension)
	{
		if(dimension == Dimension.Positive)
			return 8;
		if(dimension == Dimension.Negative)
			return 9;

		return 0;
	}

	public static Dimension GetOppositeDimension(Dimension dimension)
	{
		if(dimension == Dimension.Positive)
			return Dimension.Negative;
		if(dimension == Dimension.Negative)
			return Dimension.Positive;

		return Dimension.None;
	}
}
