using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// The game's texts by key, in the player's locale (PersistanceKey.LOCALE), read from the
/// "localization" config: { "En": { "key": "text", ... }, "Fr": { ... } }.
/// A locale missing from the config falls back to English.
/// </summary>
public class LocalizationManager
{
    private const string LOCALIZATION_CONFIG = "localization";
    private const string DEFAULT_LOCALE = "En";

    private static Dictionary<string, string> _texts;

    public static void Initialise()
    {
        string configText = Singleton<AssetBundleLibrary>.Instance.GetConfigText(LOCALIZATION_CONFIG);
        if (string.IsNullOrEmpty(configText))
        {
            Debug.LogError("[LocalizationManager] No localization config found");
            return;
        }

        JSONNode localizationJson = JSON.Parse(configText);
        string locale = PersistanceSystem.GetValueFor(PersistanceKey.LOCALE);
        JSONNode localeTexts = localizationJson[locale];
        if (localeTexts.Count == 0)
        {
            Debug.LogWarning("[LocalizationManager] No texts for locale " + locale + ", using " + DEFAULT_LOCALE);
            locale = DEFAULT_LOCALE;
            localeTexts = localizationJson[locale];
        }

        Dictionary<string, string> texts = new Dictionary<string, string>();
        foreach (string key in localeTexts.Keys)
        {
            texts[key] = localeTexts[key].Value;
        }

        _texts = texts;
        Debug.Log("[LocalizationManager] Initialised " + locale + " : " + _texts.Count + " texts");
    }

    public static bool IsInitialised()
    {
        return _texts != null && _texts.Count > 0;
    }

    /// <summary>
    /// The text for the key, or an empty string when the key has no text.
    /// </summary>
    public static string GetText(string key)
    {
        string text;
        if (_texts != null && key != null && _texts.TryGetValue(key, out text))
        {
            return text;
        }

        Debug.LogWarning("[LocalizationManager] Missing text : " + key);
        return "";
    }
}
