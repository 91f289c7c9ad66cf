using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Sydenor.Translation
{
    /// <summary>
    /// Reads the texts of a language, a flat JSON map of key to text, from the file shipped in
    /// Resources and from a downloaded file of the download folder, if there is one.
    /// </summary>
    public class I18nResourceReader
    {
        private const string LangFolder = "I18n";

        private readonly string downloadDir;

        public I18nResourceReader(string downloadDir = null)
        {
            this.downloadDir = downloadDir;
        }

        /// <summary>
        /// The folder of the language files, relative to Resources and to the data folder that
        /// downloaded ones are kept in.
        /// </summary>
        public static string BuildRelativeLangPath()
        {
            return LangFolder;
        }

        /// <summary>
        /// The shipped texts with the downloaded ones over them; an empty map when the language
        /// has neither.
        /// </summary>
        public Dictionary<string, string> Read(string lang)
        {
            var texts = new Dictionary<string, string>();

            TextAsset asset = Resources.Load<TextAsset>(LangFolder + "/" + lang);
            if (asset != null)
                Add(texts, asset.text);

            if (downloadDir != null)
            {
                string file = Path.Combine(downloadDir, lang + ".json");
                if (File.Exists(file))
                    Add(texts, File.ReadAllText(file));
            }

            return texts;
        }

        private static void Add(Dictionary<string, string> texts, string json)
        {
            foreach (KeyValuePair<string, string> pair in JsonConvert.DeserializeObject<Dictionary<string, string>>(json))
                texts[pair.Key] = pair.Value;
        }
    }
}
