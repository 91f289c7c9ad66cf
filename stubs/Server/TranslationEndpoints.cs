// Part of the servers' stand-in: the translation server that the ini's TranslationDataUrl names.
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Sydenor.Server
{
    /// <summary>
    /// Translation/I18nUpdateManager.cs: GET /translations/{lang}.json answers the language's texts,
    /// a flat JSON map of key to text, from the files under Data/I18n (the program's
    /// src/Resources/I18n/en.json); a language it holds none of answers 404.
    /// </summary>
    public static class TranslationEndpoints
    {
        public static void Map(IEndpointRouteBuilder endpoints)
        {
            endpoints.MapGet("/translations/{lang:alpha}.json", (string lang) =>
            {
                string file = Path.Combine(AppContext.BaseDirectory, "Data", "I18n", lang + ".json");
                return File.Exists(file) ? Results.Text(File.ReadAllText(file), "application/json") : ApiErrors.NotFound("No texts of " + lang);
            });
        }
    }
}
