/*
 * Holds the build's type, its debug and cheat flags and its language, and derives the store and
 * free-or-paid checks from the type. It also serves settings read lazily from the "settings" JSON
 * asset, where each top-level field becomes a Setting that Get resolves.
 */
using System.Collections.Generic;
using Assets.Scripts.Language;
using OnePF;
using UnityEngine;

namespace Common
{
    /// <summary>
    /// The build's flavour (store, free or paid, debug, cheats, language) and its settings, read from
    /// the "settings" text asset: each key holds a default and per-build-type values.
    /// </summary>
    public class BuildVersions : SingletonMonoBehaviour<BuildVersions>
    {
        public enum Types
        {
            GoogleFree, GooglePaid, AmazonFree, AmazonPaid, IosFree, IosPaid, MacFree, MacPaid,
            WP8Free, WP8Paid, WP8FreeBeta, WP8PaidBeta
        }

        /// <summary>
        /// This stays GoogleFree unless something sets another type before it is read.
        /// </summary>
        public Types CurrentType = Types.GoogleFree;
        public bool IsDebug;
        public bool IsCheatsEnabled;
        public SystemLanguage CurrentLanguage = SystemLanguage.Unknown;

        private Dictionary<string, Setting> settings;

        /// <summary>
        /// This goes by the member's name, so WP8FreeBeta counts as free just as GoogleFree does.
        /// </summary>
        public bool IsFree { get { return CurrentType.ToString().Contains("Free"); } }
        public bool IsGoogle { get { return CurrentType == Types.GoogleFree || CurrentType == Types.GooglePaid; } }
        public bool IsIos { get { return CurrentType == Types.IosFree || CurrentType == Types.IosPaid; } }
        public bool IsApple { get { return IsIos || CurrentType == Types.MacFree || CurrentType == Types.MacPaid; } }
        public bool IsWP8 { get { return CurrentType.ToString().StartsWith("WP8"); } }

        public string GetSetting(string key)
        {
            // The asset is parsed on the first call only, and later calls reuse the cached
            // dictionary.
            if (settings == null)
            {
                settings = new Dictionary<string, Setting>();
                var json = new JSON(Resources.Load<TextAsset>("settings").text);
                foreach (var field in json.fields)
                    settings[field.Key] = new Setting(json.ToJSON(field.Key));
            }
            Setting setting;
            if (settings.TryGetValue(key, out setting))
                return setting.Get();
            // An unknown key logs an error and returns null, so callers must cope with null.
            Debug.LogError("No setting " + key);
            return null;
        }

        public string GetShortLanguageName()
        {
            return LanguageParser.CurrentLocale();
        }
    }
}
