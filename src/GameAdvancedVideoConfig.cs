using UnityEngine;

/// <summary>
/// Represents the game's advanced video configuration.
/// </summary>
public class GameAdvancedVideoConfig
{
    public int Antialiasing;
    public bool VerticalSync;
    public bool Soften;
    public bool Vignette;
    public bool BlurEdges;
    public int ColorSchemeIndex;
    public float FieldOfView;

    public GameAdvancedVideoConfig()
    {
        this.Reset();
    }

    /// <summary>
    /// Resets the advanced video configuration to its default values.
    /// </summary>
    public void Reset()
    {
        this.VerticalSync = false;
        this.Antialiasing = 4;
        this.Soften = true;
        this.Vignette = false;
        this.BlurEdges = true;
        this.ColorSchemeIndex = 1;
        // FieldOfView is only broadcast, not applied here. Load keeps 70 when the key is absent.
        this.FieldOfView = 70f;
    }

    /// <summary>
    /// Applies the configuration on the current level, if any.
    /// </summary>
    public void Apply()
    {
        QualitySettings.antiAliasing = this.Antialiasing;
        // A vSyncCount of 1 waits for every vertical blank, and 0 turns vsync off.
        QualitySettings.vSyncCount = this.VerticalSync ? 1 : 0;
        // This re-applies the current quality level with expensive changes enabled.
        QualitySettings.SetQualityLevel(QualitySettings.GetQualityLevel(), true);

        // Notify all game objects the advanced video configuration has been applied.
        var allGameObjects = GameObject.FindObjectsOfType<GameObject>();

        foreach (var go in allGameObjects)
        {
            go.SendMessage("OnAdvancedVideoConfigApplied", this, SendMessageOptions.DontRequireReceiver);
        }
    }
}
