using UnityEngine;

/// <summary>
/// Sits on the main camera and holds the colour scheme picked in the advanced video settings. Game
/// enables it once the settings are applied.
/// </summary>
public class ColorManager : MonoBehaviour
{
    public ColorScheme[] ColorSchemes;

    private static ColorManager _instance;
    private ColorScheme _activeColorScheme;

    public static ColorManager Instance
    {
        get { return _instance; }
    }

    public ColorScheme ActiveColorScheme
    {
        get { return _activeColorScheme; }
    }

    void Awake()
    {
        _instance = this;
    }

    void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    void OnEnable()
    {
        _activeColorScheme = ColorSchemes[Game.Instance.Config.Video.Advanced.ColorSchemeIndex];
    }

    void OnAdvancedVideoConfigApplied(GameAdvancedVideoConfig advancedVideoConfig)
    {
        _activeColorScheme = ColorSchemes[advancedVideoConfig.ColorSchemeIndex];
    }
}
