using UnityEngine;

/// <summary>
/// The intro shown before the menu. It removes itself after Duration, and Game waits for that.
/// </summary>
public class SplashScreen : MonoBehaviour
{
    public float Duration = 3.0f;

    private static SplashScreen _instance;

    public static SplashScreen Instance
    {
        get { return _instance; }
    }

    void Awake()
    {
        _instance = this;
    }

    void Start()
    {
        Destroy(gameObject, Duration);
    }

    void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }
}
