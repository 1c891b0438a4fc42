using UnityEngine;

/// <summary>
/// Looks up the game's text in the localization asset: a tree with one top node a language and
/// "key = text" children under it.
/// </summary>
public static class Localizer
{
    private static UJeli _languages;

    /// <summary>
    /// Reads the localization asset.
    /// </summary>
    public static void Initialize()
    {
        _languages = UJeli.Parse(Resources.Load<TextAsset>("localization").text);
    }

    /// <summary>
    /// Gets the text for the key in the configured language, else in English, else the key itself.
    /// </summary>
    public static string GetString(string key)
    {
        return Lookup(Game.Instance.Config.UI.Language, key) ?? Lookup("English", key) ?? key;
    }

    /// <summary>
    /// Gets a readable name for an input, such as a key or button name: its "input." text where
    /// there is one, else the name in upper case ("space" gives "SPACE").
    /// </summary>
    public static string GetFriendlyInputString(string inputName)
    {
        string key = "input." + inputName;
        string text = GetString(key);

        return text != key ? text : inputName.ToUpper();
    }

    static string Lookup(string language, string key)
    {
        UJeli languageNode = _languages[language];
        UJeli keyNode = languageNode != null ? languageNode[key] : null;

        return keyNode != null ? keyNode.Value : null;
    }
}
