using UnityEngine;

/// <summary>
/// Base of the camera image effects: checks that effects and the effect's shader are supported,
/// makes its material, and turns the effect off when they are not.
/// </summary>
public class PostEffectsBase : MonoBehaviour
{
    protected bool _isSupported = true;

    protected void Start()
    {
        CheckResources();
    }

    /// <summary>
    /// Checks what the effect needs; an effect overrides this to check its shader and material.
    /// </summary>
    protected virtual bool CheckResources()
    {
        return CheckSupport(false);
    }

    public bool CheckSupport(bool needDepth)
    {
        _isSupported = SystemInfo.supportsImageEffects;

        return _isSupported;
    }

    /// <summary>
    /// Makes the material from the shader when there is none yet; an unsupported shader marks the
    /// effect unsupported.
    /// </summary>
    public Material CheckShaderAndCreateMaterial(Shader shader, ref Material material)
    {
        if (shader == null || !shader.isSupported)
        {
            _isSupported = false;
            return null;
        }

        if (material == null)
        {
            material = new Material(shader);
            material.hideFlags = HideFlags.HideAndDontSave;
        }

        return material;
    }

    public void ReportAutoDisable()
    {
        enabled = false;
    }
}
