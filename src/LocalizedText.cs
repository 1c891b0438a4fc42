using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fills the Text beside it with the localized text of its key.
/// </summary>
public class LocalizedText : MonoBehaviour
{
    [SerializeField]
    private string _localizationKey;

    public string LocalizationKey
    {
        get { return _localizationKey; }
        set { _localizationKey = value; }
    }

    public void Localize()
    {
        GetComponent<Text>().text = Localizer.GetString(_localizationKey);
    }

    private void OnUIConfigApplied()
    {
        Localize();
    }
}
