/*
 * Collects key/value settings from ini-style text given as a file, a Unity resource or a string,
 * and returns them as typed values. Every source goes through Parse into one StringDictionary, so
 * sources merge and a later assignment to a key replaces an earlier one, whichever source it came
 * from. Load and parse failures are logged and swallowed, and values stored before the failure are
 * kept. The typed getters default their key to the calling member's name, so a property can read
 * its own setting without naming it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using AiUnity.Common.Extensions;
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using UnityEngine;

namespace PeldaRia.Configurations
{
    public class ConfigParser
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();
        private static bool Debug => log.IsDebugEnabled;

        /// <summary>
        /// StringDictionary compares keys case-insensitively, so "mock" and "Mock" are the same
        /// key.
        /// </summary>
        private readonly StringDictionary values = new StringDictionary();

        public void ParseFile(string filePath)
        {
            // A null, empty or missing path returns quietly, with no log entry.
            if (string.IsNullOrEmpty(filePath) || !new FileInfo(filePath).Exists)
                return;

            try
            {
                if (Debug)
                    log.Debug($"Custom config file \"{filePath}\" loaded.");

                using (var reader = new StreamReader(filePath, System.Text.Encoding.UTF8))
                    Parse(reader, filePath);
            }
            catch (Exception e)
            {
                log.Error(e, "Error opening file: " + filePath);
            }
        }

        public void ParseResourceFile(string filePath, string context, bool decrypt = false)
        {
            if (string.IsNullOrEmpty(filePath))
                return;

            try
            {
                // A missing asset gives null here and is treated like empty text, returning
                // without parsing.
                var text = Resources.Load<TextAsset>(filePath)?.text;

                if (string.IsNullOrWhiteSpace(text))
                    return;

                // The whole text is decrypted before parsing, so keys and values are read from the
                // decrypted text.
                if (decrypt)
                    text = Utils.Security.SimpleCryptor.DecryptAscii(text);

                if (Debug)
                    log.Debug($"Custom resources config file \"{filePath}\" of context \"{context}\" loaded.");

                ParseString(text, context);
            }
            catch (Exception e)
            {
                log.Error(e, "Error opening file from resources: " + filePath);
            }
        }

        /// <summary>
        /// Parses given string 
        /// </summary>
        public void ParseString(string str, string context)
        {
            // Null or blank input is a no-op and leaves stored values untouched.
            if (string.IsNullOrWhiteSpace(str))
                return;

            using (var reader = new StringReader(str))
                Parse(reader, context);
        }

        private void Parse(TextReader reader, string context)
        {
            try
            {
                string line;
                var lineNumber = 0;
                while ((line = reader.ReadLine()) != null)
                {
                    lineNumber++;

                    // A line is a comment only when its first non-blank character is ';' or '#';
                    // text after a value on the same line stays part of the value.
                    if (string.IsNullOrWhiteSpace(line) || line.Trim().StartsWith(";") || line.Trim().StartsWith("#"))
                        continue;

                    // Splits at the first '=', so "Url = a=b" gives key "Url" and value "a=b"; idx
                    // <= 0 rejects both a missing '=' and a line that begins with '='.
                    int idx = line.IndexOf("=", StringComparison.Ordinal);
                    if (idx <= 0)
                    {
                        log.Warn($"config line has no = char, file: {context}:{lineNumber}");
                        continue;
                    }

                    var key = line.Substring(0, idx).Trim();
                    var value = line.Substring(idx + 1).Trim();

                    // Catches lines such as "   = x", where the '=' follows only whitespace.
                    if (string.IsNullOrWhiteSpace(key))
                    {
                        log.Warn($"config line has empty key, file: {context}:{lineNumber}");
                        continue;
                    }

                    // An empty right side is stored as "", so "Mock =" makes the key present with
                    // an empty value.
                    values[key] = value;
                }
            }
            catch (Exception e)
            {
                // An exception ends reading of the remaining lines, but lines already stored stay
                // in the dictionary.
                log.Error(e, "Error parsing file: " + context);
            }
        }

        public string GetValue([CallerMemberName] string key = null, string defaultValue = null)
        {
            if (key == null)
            {
                // Reached only when a caller passes null explicitly, because CallerMemberName
                // fills the key otherwise.
                throw new ArgumentNullException(nameof(key));
            }

            return values.ContainsKey(key)
                ? values[key]
                : defaultValue;
        }

        public bool GetBoolValue([CallerMemberName] string key = null)
        {
            // Only "true" in any letter case counts; "1", "yes", an empty value or a missing key
            // all give false.
            return "true".Equals(GetValue(key), StringComparison.InvariantCultureIgnoreCase);
        }

        public int GetIntValue([CallerMemberName] string key = null, int defaultValue = 0)
        {
            // int.TryParse uses the current culture; a missing or unparsable value returns
            // defaultValue.
            return int.TryParse(GetValue(key), out var value)
                ? value
                : defaultValue;
        }

        public double GetDoubleValue([CallerMemberName] string key = null, double defaultValue = double.NaN)
        {
            // Invariant culture with thousands separators allowed, so "1,234.5" gives 1234.5; the
            // NaN default lets callers detect a missing value with double.IsNaN.
            return double.TryParse(GetValue(key), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var value)
                ? value
                : defaultValue;
        }

        public T? GetEnum<T>([CallerMemberName] string key = null, T? defaultValue = default) where T : struct, Enum
        {
            // Returns defaultValue, null unless given, when the value is missing or cannot be
            // converted.
            return Utils.EnumUtils<T>.TryConvert(GetValue(key), out var value, true)
                ? value
                : defaultValue;
        }

        public SortedSet<T> GetSortedSet<T>([CallerMemberName] string key = null, T defaultValue = default) where T : struct, Enum
        {
            var str = GetValue(key);
            // A missing key gives null, while a present but empty value such as "A =" splits into
            // no tokens and gives an empty set.
            if (str == null)
            {
                return null;
            }

            // Tokens are separated by commas, semicolons or spaces, so "A, B;A" gives {A, B}; a
            // token that fails to convert adds defaultValue rather than being skipped.
            return ParseToSortedSet<string, T>(
                str.Split(new[] { ",", ";", " " }, StringSplitOptions.RemoveEmptyEntries),
                s => Utils.EnumUtils<T>.TryConvert(s, out var value, true) ? value : defaultValue);
        }

        private static SortedSet<TTargetType> ParseToSortedSet<TSourceType, TTargetType>(IEnumerable<TSourceType> jsonArray, Func<TSourceType, TTargetType> parseFunc, IComparer<TTargetType> comparer = null)
        {
            if (jsonArray == null)
            {
                return new SortedSet<TTargetType>();
            }

            var items = jsonArray.ToArray();
            // A null comparer means the default comparer, which orders enum values by their
            // underlying number.
            var set = new SortedSet<TTargetType>(comparer);
            foreach (var item in items)
            {
                var parsed = parseFunc(item);
                if (parsed != null)
                {
                    set.Add(parsed);
                }
            }

            return set;
        }

        public void Clear()
        {
            // Removes every value merged so far from all sources.
            values.Clear();
        }
    }
}
