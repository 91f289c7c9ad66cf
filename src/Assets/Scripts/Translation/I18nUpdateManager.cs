using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using JetBrains.Annotations;
using Newtonsoft.Json;
using PeldaRia.Logging;
using Sydenor;
using Sydenor.Backend.Http;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Settings;
using Sydenor.Translation;

namespace Assets.Scripts.Translation
{
    /// <summary>
    /// Keeps the texts of the current language up to date: now and then fetches the language
    /// file from the translation server, keeps it in the data folder and reloads I18n with it.
    /// </summary>
    [UsedImplicitly]
    public class I18nUpdateManager : IRefreshable
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(I18nUpdateManager));

        private static readonly TimeSpan CheckInterval = TimeSpan.FromHours(1);

        private readonly HttpClient http;

        private readonly string langDir;

        private string checkedLang;

        private DateTime nextCheckUtc;

        public I18nUpdateManager(IHttpClientFactory httpClientFactory)
        {
            http = httpClientFactory.CreateWithUA();
            langDir = Path.Combine(AppConfig.DataDir, I18nResourceReader.BuildRelativeLangPath());
            I18n.Instance.Init(new I18nResourceReader(langDir));
        }

        public async Task RefreshAsync()
        {
            string lang = I18n.Instance.Lang;
            if (lang == checkedLang && DateTime.UtcNow < nextCheckUtc)
                return;

            checkedLang = lang;
            nextCheckUtc = DateTime.UtcNow + CheckInterval;

            string json;
            using (HttpResponseMessage response = await http.GetAsync(new Uri(AppConfig.TranslationDataUrl + "/" + lang + ".json")))
            {
                // A language the server has no file for keeps the shipped texts.
                if (response.StatusCode == HttpStatusCode.NotFound)
                    return;

                response.EnsureSuccessStatusCode();
                json = await response.Content.ReadAsStringAsync();
            }

            // Throws on a file that is not a text map, so it is never stored.
            JsonConvert.DeserializeObject<Dictionary<string, string>>(json);

            string file = Path.Combine(langDir, lang + ".json");
            if (File.Exists(file) && File.ReadAllText(file) == json)
                return;

            Directory.CreateDirectory(langDir);
            File.WriteAllText(file, json);
            log.Info($"Texts of '{lang}' updated");

            I18n.Instance.Init(new I18nResourceReader(langDir));
        }
    }
}
