/*
 * Holds one merged key-to-text table for the current language. Load reads the default language's
 * texts and overlays those of Lang. GetText looks keys up in that table, loading on first use if
 * nothing is loaded. SetLang and Init both reload. A single shared instance starts in the default
 * language, and the static catalogues all read through it.
 */
using System;
using System.Collections.Generic;
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using Sydenor.Translation;

namespace Sydenor
{
    /// <summary>
    /// The program's texts in the current language. Each part of the program reads its texts
    /// through its own catalogue; a language without its own file, or a key missing from it,
    /// gets the English text.
    /// </summary>
    public class I18n
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(I18n));

        private static readonly string[] Langs = { "en", "de", "fr", "es", "it", "cs" };
        /// <summary>
        /// Must stay index-aligned with Langs; LangLong uses the same position, so "de" maps to
        /// "Deutsch".
        /// </summary>
        private static readonly string[] LangLongs = { "English", "Deutsch", "Français", "Español", "Italiano", "Čeština" };

        public static I18n Instance { get; } = new I18n();

        public static I18nCatalogue General { get; } = new I18nCatalogue("General");
        public static I18nCatalogue Other { get; } = new I18nCatalogue("Other");
        public static I18nCatalogue Settings { get; } = new I18nCatalogue("Settings");
        public static I18nCatalogue Dashboard { get; } = new I18nCatalogue("Dashboard");
        public static I18nCatalogue Backend { get; } = new I18nCatalogue("Backend");
        public static I18nCatalogue Workout { get; } = new I18nCatalogue("Workout");
        public static I18nCatalogue Training { get; } = new I18nCatalogue("Training");

        /// <summary>
        /// Keys already warned about, so each missing key logs once per instance. GetText locks it
        /// so concurrent callers share one set.
        /// </summary>
        private readonly HashSet<string> missingKeys = new HashSet<string>();
        private I18nResourceReader reader = new I18nResourceReader();
        private Dictionary<string, string> texts;

        private I18n()
        {
            Lang = DefaultLang;
        }

        public string DefaultLang => "en";

        public string Lang { get; private set; }

        /// <summary>
        /// Lang only ever holds a value from Langs, so IndexOf never returns -1 here.
        /// </summary>
        public string LangLong => LangLongs[Array.IndexOf(Langs, Lang)];

        public string[] SupportedLangs => Langs;

        public string[] SupportedLangLongs => LangLongs;

        /// <summary>
        /// An unsupported or missing language falls back to the default one.
        /// </summary>
        public void SetLang(string lang)
        {
            string chosen = Array.IndexOf(Langs, lang) >= 0 ? lang : DefaultLang;
            if (chosen != lang)
                log.Warn($"Language '{lang}' is not supported, using '{chosen}'");

            // The same language with texts already loaded skips the reload.
            if (chosen == Lang && texts != null)
                return;

            Lang = chosen;
            Load();
        }

        internal void Init(I18nResourceReader resourceReader)
        {
            // Replaces the reader and reloads at once, so texts come from the new source without a
            // language change.
            reader = resourceReader;
            Load();
        }

        internal string GetText(string catalogue, string key)
        {
            // Nothing loaded yet means the first lookup loads the table.
            Dictionary<string, string> current = texts ?? Load();
            if (current.TryGetValue(key, out string text))
                return text;

            lock (missingKeys)
            {
                if (missingKeys.Add(key))
                    log.Warn($"No text for key '{key}' ({catalogue}, {Lang})");
            }

            // Returning the key itself shows the missing text on screen rather than leaving it
            // blank.
            return key;
        }

        private Dictionary<string, string> Load()
        {
            Dictionary<string, string> loaded = reader.Read(DefaultLang);
            if (Lang != DefaultLang)
            {
                // Entries overwrite or add, so keys found only in the language file are kept too.
                foreach (KeyValuePair<string, string> pair in reader.Read(Lang))
                    loaded[pair.Key] = pair.Value;
            }

            // The table is published only once fully built, so a lookup never sees a half-merged
            // dictionary.
            texts = loaded;
            return loaded;
        }
    }
}
