using UnityEngine;

/// <summary>
/// Plays the music across scene loads. The volume moves toward TargetVolume times the configured
/// music volume, taking FadeDuration for a full swing.
/// </summary>
public class MusicManager : MonoBehaviour
{
    public float FadeDuration = 2.0f;

    private static MusicManager _instance;
    private float _targetVolume = 1.0f;
    private float _musicVolume;

    public static MusicManager Instance
    {
        get { return _instance; }
    }

    public float TargetVolume
    {
        get { return _targetVolume; }
        set { _targetVolume = value; }
    }

    void Awake()
    {
        _instance = this;

        DontDestroyOnLoad(this);
    }

    void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    void Update()
    {
        // Unscaled time keeps the fade going while the game is paused.
        audio.volume = Mathf.MoveTowards(audio.volume, _targetVolume * _musicVolume, Time.unscaledDeltaTime / FadeDuration);
    }

    void OnAudioConfigApplied(GameAudioConfig audioConfig)
    {
        _musicVolume = audioConfig.MusicVolume;
    }

    void OnGoToLevel()
    {
        _targetVolume = 0.0f;
    }

    void OnLevelStarted()
    {
        _targetVolume = 1.0f;
    }

    void OnEnterHomeMenu()
    {
        _targetVolume = 1.0f;
    }
}
