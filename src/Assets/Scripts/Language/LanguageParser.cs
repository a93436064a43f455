/*
 * Loads the localized string table from an XML resource and decides which language the game shows.
 * Read fills a dictionary supplied by the caller from every s element, taking the text child as
 * the key and the child named after the requested or fallback language tag as the value.
 * CurrentTranslition takes the build-level language, or the device language when the build says
 * Unknown, and folds it into the supported set. CurrentLocale turns that result into a two-letter
 * code, so the two always agree.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Common;
using UnityEngine;

namespace Assets.Scripts.Language
{
    class LanguageParser
    {
        public static void Read(Dictionary<string, string> strings, string languageTag, string defaultLanguageTag, List<string> notTranslated)
        {
            Debug.Log("current language tag: " + languageTag);
            // The whole asset text is read into a string before parsing starts.
            var xml = Resources.Load("XML/stringsNorm") as TextAsset;
	        var data = new StringReader(xml.text);
            string xmlText = data.ReadToEnd();
            data.Close();
            
            var xmlData = new XmlDocument();
            // Clearing the resolver stops XmlDocument from fetching external DTDs or entities
            // while it loads.
            xmlData.XmlResolver = null;
            xmlData.LoadXml(xmlText);

            XmlNodeList elements = xmlData.GetElementsByTagName("s");

            foreach (XmlNode node in elements)
            {
                string textTag = null;
                string translation = null;
                string defaultTranslation = null;
                // Children are matched by element name. A text child gives the key, and children
                // named exactly languageTag or defaultLanguageTag give the translation or the
                // fallback. Any other child is ignored, and if a name appears twice the last one
                // wins.
                foreach (XmlNode childNode in node.ChildNodes)
                {
                    if (childNode.Name == "text")
                        textTag = childNode.InnerText;
                    else if (childNode.Name == languageTag)
                        translation = childNode.InnerText;
                    else if (childNode.Name == defaultLanguageTag)
                        defaultTranslation = childNode.InnerText;
                }
                // Entries without a key are skipped with a warning and never reach the dictionary
                // or the notTranslated list.
                if (string.IsNullOrEmpty(textTag))
                    Debug.LogWarning("Empty text key!");
                else
                {
                    if (string.IsNullOrEmpty(translation))
                    {
                        // The fallback chain is the requested language, then the default language,
                        // then the key itself, so a missing entry still shows readable text. For
                        // example, key menu_play with only an en child, requested as de with
                        // default en, yields the en text and is still listed as untranslated.
                        translation = string.IsNullOrEmpty(defaultTranslation)
                                          ? textTag
                                          : defaultTranslation;
                        if (notTranslated != null)
                            notTranslated.Add(textTag);
                        Debug.LogWarning("text: " + textTag + " not translated");
                    }
                    // Duplicate keys keep the first value read; later ones only log a warning.
                    if (strings.ContainsKey(textTag))
                        Debug.LogWarning("Already exists: " + textTag);
                    else
                        strings.Add(textTag, translation);
                }
            }
        }

        public static string CurrentLocale()
        {
            SystemLanguage sl = CurrentTranslition();
            // CurrentTranslition returns only the seven languages below or English, so the default
            // branch is reached for English.
            switch(sl)
            {
                case SystemLanguage.Russian: return "ru";
                case SystemLanguage.Chinese: return "zh";
                case SystemLanguage.German: return "de";
                case SystemLanguage.French: return "fr";
                case SystemLanguage.Japanese: return "ja";
                case SystemLanguage.Korean: return "ko";
                case SystemLanguage.Spanish: return "es";
                default: return "en";
            }
        }

        public static SystemLanguage CurrentTranslition()
        {
            var buildLanguage = BuildVersions.Instance.CurrentLanguage;
            // A build-level language other than Unknown overrides the device language.
            var requestedLanguage = buildLanguage == SystemLanguage.Unknown ? Application.systemLanguage : buildLanguage;
            switch (requestedLanguage)
            {
                case SystemLanguage.German:
		        case SystemLanguage.Spanish:
                case SystemLanguage.French:
                case SystemLanguage.Japanese:
                case SystemLanguage.Korean:
                case SystemLanguage.Chinese:
                case SystemLanguage.Russian:
                    return requestedLanguage;
                // Ukrainian and Belarusian use the Russian translation; every other language not
                // listed above falls back to English.
                case SystemLanguage.Ukrainian:
                case SystemLanguage.Belarusian:
                    return SystemLanguage.Russian;
                default: 
                    return SystemLanguage.English;
            }
        }
    }
}
