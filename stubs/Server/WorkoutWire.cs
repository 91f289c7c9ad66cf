// Part of the servers' stand-in: workouts as the REST API sends them, and their figures.
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace Sydenor.Server
{
    /// <summary>
    /// A workout goes out in the fields Workout/WorkoutDataFactory.cs reads: id, name, type
    /// (WorkoutType: 0 watts, 1 watts per kilogram, 2 percent of FTP, 3 slope), certification,
    /// author_id, author_name, description, tss, if, duration (seconds), video_preview_url,
    /// video_url, is_favourite, promo_picture_url, recommended_route_id, and in a detail also
    /// intervals [{id, duration, primary_value, secondary_value}] and instructions [{time,
    /// duration, text}]. The server's own fields (kind, categories, favouriteOf,
    /// trainingPeaksWodId) stay in.
    /// </summary>
    public static class WorkoutWire
    {
        private const int PercentOfFtp = 2;
        private const int WattsPerKilogram = 1;
        private const int Watts = 0;

        private static readonly string[] ServerFields = { "kind", "categories", "favouriteOf", "trainingPeaksWodId" };

        /// <summary>
        /// Call under the data's lock.
        /// </summary>
        public static JsonObject ToWire(JsonObject workout, int userId, bool withSteps)
        {
            var wire = (JsonObject)workout.DeepClone();
            foreach (string field in ServerFields)
            {
                wire.Remove(field);
            }
            if (!withSteps)
            {
                wire.Remove("intervals");
                wire.Remove("instructions");
            }
            wire["is_favourite"] = IsFavourite(workout, userId);
            return wire;
        }

        public static bool IsFavourite(JsonObject workout, int userId)
        {
            return workout["favouriteOf"]?.AsArray().Any(id => (int)id == userId) ?? false;
        }

        /// <summary>
        /// A JSON number of any kind as a double; the fallback when it is missing.
        /// </summary>
        public static double Number(JsonNode node, double fallback)
        {
            return node == null ? fallback : double.Parse(node.ToJsonString(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Sets duration, if and tss from the intervals: IF is the root mean square of the steps'
        /// share of FTP, TSS = hours * IF^2 * 100. Watts are taken against the user's FTP; a slope
        /// workout gets no IF and TSS.
        /// </summary>
        public static void SetFigures(JsonObject workout, double ftp, double weight)
        {
            JsonArray intervals = workout["intervals"]?.AsArray() ?? new JsonArray();
            double seconds = 0;
            double squares = 0;
            int type = (int?)workout["type"] ?? PercentOfFtp;
            foreach (JsonNode interval in intervals)
            {
                double duration = Number(interval["duration"], 0);
                double value = Number(interval["primary_value"], 0);
                double share = type == PercentOfFtp ? value / 100
                    : type == Watts ? value / ftp
                    : type == WattsPerKilogram ? value * weight / ftp
                    : 0;
                seconds += duration;
                squares += duration * share * share;
            }
            double intensity = seconds > 0 ? Math.Sqrt(squares / seconds) : 0;
            workout["duration"] = seconds;
            workout["if"] = Math.Round(intensity, 2);
            workout["tss"] = Math.Round(seconds / 3600 * intensity * intensity * 100);
        }
    }
}
