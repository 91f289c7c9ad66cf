// Part of the servers' stand-in: reads the workout files that /interval/import takes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json.Nodes;

namespace Sydenor.Server
{
    /// <summary>
    /// ERG (watts) and MRC (percent of FTP) course files:
    /// <code>
    /// [COURSE HEADER]
    /// DESCRIPTION = ...
    /// FILE NAME = ...
    /// MINUTES PERCENT            (MINUTES WATTS in an ERG file)
    /// [END COURSE HEADER]
    /// [COURSE DATA]
    /// 0.00  50                   minute and target; a step is two points of one target, a ramp
    /// 10.00 50                   two points of two targets (it gets their mean)
    /// [END COURSE DATA]
    /// [COURSE TEXT]
    /// 600  Hold it  10           second, text, seconds shown (tab-separated)
    /// [END COURSE TEXT]
    /// </code>
    /// The name is FILE NAME, else the file's name without extension.
    /// </summary>
    public static class WorkoutFile
    {
        private const int WattsType = 0;
        private const int PercentOfFtpType = 2;

        /// <summary>
        /// A workout {name, description, type, intervals, instructions}, or null with the reason.
        /// </summary>
        public static JsonObject Read(string fileName, string content, out string problem)
        {
            string extension = Path.GetExtension(fileName ?? "").ToLowerInvariant();
            if (extension != ".erg" && extension != ".mrc")
            {
                problem = "Workout files of type " + extension + " are not supported; ERG and MRC are";
                return null;
            }

            var header = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var points = new List<(double Minute, double Value)>();
            var instructions = new JsonArray();
            int type = extension == ".erg" ? WattsType : PercentOfFtpType;
            string section = null;
            foreach (string rawLine in content.Split('\n'))
            {
                string line = rawLine.Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                if (line.StartsWith("[", StringComparison.Ordinal))
                {
                    section = line.StartsWith("[END", StringComparison.OrdinalIgnoreCase) ? null : line.ToUpperInvariant();
                    continue;
                }
                switch (section)
                {
                    case "[COURSE HEADER]":
                        int equals = line.IndexOf('=');
                        if (equals > 0)
                        {
                            header[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                        }
                        else if (line.StartsWith("MINUTES", StringComparison.OrdinalIgnoreCase))
                        {
                            type = line.IndexOf("WATTS", StringComparison.OrdinalIgnoreCase) >= 0 ? WattsType : PercentOfFtpType;
                        }
                        break;
                    case "[COURSE DATA]":
                        string[] values = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                        if (values.Length < 2 || !TryNumber(values[0], out double minute) || !TryNumber(values[1], out double value))
                        {
                            problem = "Not a course data line: " + line;
                            return null;
                        }
                        points.Add((minute, value));
                        break;
                    case "[COURSE TEXT]":
                        string[] parts = rawLine.Trim('\r').Split('\t');
                        if (parts.Length >= 2 && TryNumber(parts[0], out double time))
                        {
                            instructions.Add(new JsonObject
                            {
                                ["time"] = time,
                                ["duration"] = parts.Length > 2 && TryNumber(parts[2], out double shown) ? shown : 10,
                                ["text"] = parts[1].Trim()
                            });
                        }
                        break;
                }
            }

            var intervals = new JsonArray();
            for (int i = 1; i < points.Count; i++)
            {
                double seconds = Math.Round((points[i].Minute - points[i - 1].Minute) * 60);
                if (seconds > 0)
                {
                    intervals.Add(new JsonObject
                    {
                        ["id"] = intervals.Count + 1,
                        ["duration"] = seconds,
                        ["primary_value"] = (points[i].Value + points[i - 1].Value) / 2,
                        ["secondary_value"] = 0
                    });
                }
            }
            if (intervals.Count == 0)
            {
                problem = "The file has no course data";
                return null;
            }

            problem = null;
            header.TryGetValue("FILE NAME", out string name);
            header.TryGetValue("DESCRIPTION", out string description);
            return new JsonObject
            {
                ["name"] = string.IsNullOrWhiteSpace(name) ? Path.GetFileNameWithoutExtension(fileName) : name,
                ["description"] = description ?? "",
                ["type"] = type,
                ["intervals"] = intervals,
                ["instructions"] = instructions
            };
        }

        private static bool TryNumber(string text, out double value)
        {
            return double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }
    }
}
