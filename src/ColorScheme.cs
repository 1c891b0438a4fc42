using UnityEngine;

/// <summary>
/// The two colours the colour ramp maps the dimensions to.
/// </summary>
[System.Serializable]
public class ColorScheme
{
    public Color PositiveColor;
    public Color NegativeColor;
}
