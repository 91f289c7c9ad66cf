using System;
using AiUnity.NLog.Core;
using PeldaRia.Logging;

namespace Sydenor.Translation
{
    /// <summary>
    /// The texts of one part of the program (I18n.General, I18n.Other, ...), looked up by key.
    /// </summary>
    public class I18nCatalogue
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(I18nCatalogue));

        private readonly string name;

        internal I18nCatalogue(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// The text of the key with the arguments put in its {0}, {1}... places; a key with no
        /// text gives the key itself.
        /// </summary>
        public string Get(string key, params object[] args)
        {
            string text = I18n.Instance.GetText(name, key);
            if (args == null || args.Length == 0)
                return text;

            try
            {
                return string.Format(text, args);
            }
            catch (FormatException e)
            {
                log.Warn(e, $"Text of key '{key}' ({name}) does not fit its {args.Length} arguments");
                return text;
            }
        }
    }
}
