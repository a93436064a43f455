using System.Collections.Generic;
using Assets.Scripts.Language;

/// <summary>
/// The game's texts in the language LanguageParser picks, read once; a key with no text comes back
/// as itself.
/// </summary>
internal class LanguageDispatcher
{
    private const string DefaultLanguage = "en";

    private static LanguageDispatcher _instance;
    private readonly Dictionary<string, string> strings = new Dictionary<string, string>();

    public static LanguageDispatcher instance
    {
        get { return _instance ?? (_instance = new LanguageDispatcher()); }
    }

    private LanguageDispatcher()
    {
        LanguageParser.Read(strings, LanguageParser.CurrentLocale(), DefaultLanguage, null);
    }

    public string GetString(string key)
    {
        string text;
        return key != null && strings.TryGetValue(key, out text) ? text : key;
    }
}
