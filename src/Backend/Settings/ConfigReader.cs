/*
 * Reads INI-style key = value text from a disk file, a Unity resource (optionally decrypted) or a
 * string into one dictionary. A later line with the same key replaces the earlier value. All three
 * entry points funnel into Parse, which logs errors instead of throwing, so a bad source leaves
 * the values read so far in place. GetValue serves lookups with a caller-supplied default.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using PeldaRia.Utils.Security;
using UnityEngine;

namespace Sydenor.Backend.Settings
{
    public class ConfigReader
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        /// <summary>
        /// StringDictionary lowercases its keys, so 'DataDir' and 'datadir' are the same entry.
        /// </summary>
        private readonly StringDictionary values = new StringDictionary();
        private static bool Debug { get { return log.IsDebugEnabled; } }

        /// <summary>
        /// A null, empty or missing path is ignored silently, so optional files can be passed
        /// unconditionally.
        /// </summary>
        public void ParseFile(string filePath)
        {
            if (String.IsNullOrEmpty(filePath))
                return;

            var fi = new FileInfo(filePath);
            if (!fi.Exists)
                return;

            try
            {
                if (Debug)
                {
                    // At debug level the whole file is read one extra time just to log its
                    // contents.
                    log.Debug("Custom config file \"" + filePath + "\":\n" + File.ReadAllText(filePath));
                }

                using (var r = new StreamReader(filePath, Encoding.UTF8))
                {
                    Parse(r, filePath);
                }
            }
            catch (Exception e)
            {
                log.Error(e, $"Error opening file: {filePath}");
            }
        }

        /// <summary>
        /// filePath is a Resources path without an extension, and context labels the log lines for
        /// the parsed text. A missing or blank asset returns quietly.
        /// </summary>
        public void ParseResourceFile(string filePath, string context, bool decrypt = false)
        {
            if (String.IsNullOrEmpty(filePath))
                return;

            try
            {
                var text = Resources.Load<TextAsset>(filePath);

                if (text == null)
                    return;

                var textStr = text.text;
                
                if (String.IsNullOrWhiteSpace(textStr))
                    return;

                if (decrypt)
                {
                    // Decrypts before parsing when requested. A failure here lands in the catch
                    // below and skips the whole resource.
                    textStr = SimpleCryptor.DecryptAscii(textStr);    
                }
                
                if (Debug)
                {
                    log.Debug("Custom resources config file \"" + filePath + "\" loaded");
                }

                ParseString(textStr, context);
            }
            catch (Exception e)
            {
                log.Error(e, $"Error opening file from resources: {filePath}");
            }
        }
        
        public void ParseString(string str, string context)
        {
            // Null or whitespace-only text does nothing, which lets callers pass empty sections.
            if (String.IsNullOrWhiteSpace(str))
                return;

            using (TextReader r = new StringReader(str))
            {
                Parse(r, context);
            }
        }

        private void Parse(TextReader reader, string context)
        {
            try
            {
                String line;
                var lineNumber = 0;
                while ((line = reader.ReadLine()) != null)
                {
                    lineNumber++;

                    //Empty or comment lines
                    if (String.IsNullOrWhiteSpace(line) || line.StartsWith(";") || line.StartsWith("#"))
                        continue;
                    
                    // Splits at the first '=', so values may contain '=': 'GaUrl = a?b=c' gives
                    // key GaUrl and value 'a?b=c'. Index 0 means the line starts with '=' and is
                    // rejected like a line with no '='. The comment markers above count only in
                    // the first column, because the line is not trimmed before that check.
                    var index = line.IndexOf("=", StringComparison.Ordinal);
                    if (index <= 0)
                    {
                        log.Warn($"config line has no = char, file: {context}:{lineNumber}");
                        continue;
                    }

                    var key = line.Substring(0, index).Trim();
                    // An empty value after '=' is stored as an empty string, not skipped.
                    var val = line.Substring(index + 1).Trim();

                    // Catches keys made only of spaces, such as '   = x', which pass the index
                    // check but trim to empty.
                    if (String.IsNullOrWhiteSpace(key))
                    {
                        log.Warn($"config line has empty key, file: {context}:{lineNumber}");
                        continue;
                    }
                    
                    // Uses assignment, not Add, so a repeated key silently replaces the earlier
                    // value, both within one source and across sources.
                    values[key] = val;
                }
            }
            catch (Exception e)
            {
                // A read failure stops this source, but lines already parsed stay in the
                // dictionary.
                log.Error(e, $"Error parsing file: {context}");
            }
        }
        
        /// <summary>
        /// Returns defaultValue only when the key is absent. A key present with an empty value
        /// returns the empty string.
        /// </summary>
        public string GetValue(string key, string defaultValue = null)
        {
            if (!values.ContainsKey(key))
                return defaultValue;
            return values[key];            
        }

        public void Clear()
        {
            values.Clear();
        }
    }
}
