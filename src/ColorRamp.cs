/*
 * Each frame, copies the active color scheme's positive and negative colors into the effect
 * material and draws the camera image through it.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ColorRamp : ImageEffectBase
{
    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        ColorScheme colorScheme = ColorManager.Instance.ActiveColorScheme;

        Material.SetColor("_PosColor", colorScheme.PositiveColor);
        Material.SetColor("_NegColor", colorScheme.NegativeColor);

        Graphics.Blit(source, destination, Material);
    }
}
