/*
 * Softens the camera image with a post-process blur. The frame is downsampled, then blurred
 * horizontally and vertically for a set number of iterations, then blended back over the
 * full-resolution source. While Controls.IsDrunk holds, spread, intensity and the edge vignette
 * switch to stronger values; otherwise they follow the advanced video config cached in Awake.
 * Temporary render textures are handed along a chain, and each one is released right after the
 * next pass reads it.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Soften : PostEffectsBase
{
    [Range(0, 1)]
    public float Intensity = 0.5f;

    public float DrunkIntensity = 1.0f;

    [Range(0, 5)]
    public float Spread = 0.5f;

    public float DrunkSpread = 1.0f;

    [Range(0, 2)]
    public int Downsampling = 1;

    [Range(1, 10)]
    public int Iterations = 2;

    public Shader Shader;

    public int DownsamplePass;

    public int HorizontalBlurPass = 1;

    public int VerticalBlurPass = 2;

    public int FinalBlendPass = 3;

    public Texture2D VignetteTexture;

    public Texture2D ClearTexture;

    public bool EnableEdgeBlur;

    void Awake()
    {
        if (Game.Instance != null)
        {
            // When Game does not exist, as can happen in edit mode, no config is cached; intensity
            // is then zero and the clear texture is used unless drunk.
            _advancedVideoConfig = Game.Instance.Config.Video.Advanced;
        }
    }

    protected override bool CheckResources()
    {
        this.CheckSupport(false);

        this.CheckShaderAndCreateMaterial(this.Shader, ref this._material);

        if (!_isSupported)
        {
            this.ReportAutoDisable();
            return false;
        }

        return _isSupported;
    }

    void OnDestroy()
    {
        if (_material != null)
        {
            UnityEngine.Object.DestroyImmediate(_material);
        }
    }

    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // When the effect is unsupported, the image passes through unchanged.
        if (!this._isSupported)
        {
            Graphics.Blit(source, destination);
            return;
        }

        source.filterMode = FilterMode.Bilinear;

        // Each downsampling step halves the size: at 1, a 1920x1080 frame is blurred at 960x540
        // and sizeMod is 0.5.
        var renderWidth = source.width >> this.Downsampling;
        var renderHeight = source.height >> this.Downsampling;

        float sizeMod = 1.0f / (1 << this.Downsampling);

        RenderTexture previousRenderTexture = RenderTexture.GetTemporary(renderWidth, renderHeight, 0, source.format);
        previousRenderTexture.filterMode = FilterMode.Bilinear;

        Graphics.Blit(source, previousRenderTexture, this._material, this.DownsamplePass);

        RenderTexture currentRenderTexture = null;

        for (int i = 0; i < this.Iterations; ++i)
        {
            float iterationOffset = i;
            // Spread is scaled to the smaller texture and grows by one per iteration, so a spread
            // of 0.5 at downsampling 1 gives offsets of 0.25 and then 1.25.
            this._material.SetVector("_BlurParams", new Vector4((Controls.IsDrunk ? DrunkSpread : Spread) * sizeMod + iterationOffset, 0.0f, 0.0f, 0.0f));

            // Horizontal
            currentRenderTexture = RenderTexture.GetTemporary(renderWidth, renderHeight, 0, source.format);
            currentRenderTexture.filterMode = FilterMode.Bilinear;

            Graphics.Blit(previousRenderTexture, currentRenderTexture, this._material, this.HorizontalBlurPass);

            // Released once the pass has read it, so after the loop only the last result is held.
            // With zero iterations, the downsampled image goes straight to the final blend.
            RenderTexture.ReleaseTemporary(previousRenderTexture);

            previousRenderTexture = currentRenderTexture;

            // Vertical
            currentRenderTexture = RenderTexture.GetTemporary(renderWidth, renderHeight, 0, source.format);
            currentRenderTexture.filterMode = FilterMode.Bilinear;

            Graphics.Blit(previousRenderTexture, currentRenderTexture, this._material, this.VerticalBlurPass);

            RenderTexture.ReleaseTemporary(previousRenderTexture);

            previousRenderTexture = currentRenderTexture;
        }

        // The final pass receives the unblurred full-resolution source alongside the blurred
        // result.
        this._material.SetTexture("_Original", source);
        this._material.SetFloat("_Intensity", Controls.IsDrunk ? this.DrunkIntensity : _advancedVideoConfig != null && _advancedVideoConfig.Soften? Intensity: 0f);
        this._material.SetTexture("_Vignette", (EnableEdgeBlur && _advancedVideoConfig != null && _advancedVideoConfig.BlurEdges) || Controls.IsDrunk ? VignetteTexture : ClearTexture);

        Graphics.Blit(previousRenderTexture, destination, this._material, this.FinalBlendPass);

        RenderTexture.ReleaseTemporary(previousRenderTexture);
    }

    void OnAdvancedVideoConfigApplied(GameAdvancedVideoConfig advancedVideoConfig)
    {
        // Enabled whenever any of the three effects could apply.
        enabled = Controls.IsDrunk || advancedVideoConfig.Soften || advancedVideoConfig.BlurEdges;
    }

    private Material _material;

    private GameAdvancedVideoConfig _advancedVideoConfig;
}
