/*
 * Base for camera image effects. It builds a material from Shader on first use and disables itself
 * where image effects or the shader are unsupported.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
public class ImageEffectBase : MonoBehaviour
{
    public Shader Shader;

    public Material Material
    {
        get
        {
            if (_material == null)
            {
                _material = new Material(Shader);
                // HideAndDontSave keeps the material out of saved scenes, so OnDisable destroys it
                // by hand; the getter rebuilds it on next use.
                _material.hideFlags = HideFlags.HideAndDontSave;
            }

            return _material;
        }
    }

    protected virtual void Start()
    {
        if (!SystemInfo.supportsImageEffects)
        {
            enabled = false;
            return;
        }

        if (Shader == null || !Shader.isSupported)
            enabled = false;
    }

    protected virtual void OnDisable()
    {
        if (_material != null)
        {
            DestroyImmediate(_material);
            _material = null;
        }
    }

    protected Material _material;
}
