// Part of the servers' stand-in: a stored user as the REST API's user profile, and the profile
// parameters a client sends applied to it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace Sydenor.Server
{
    /// <summary>
    /// The profile's fields are those that User/UserDataFactory.ParseUser reads. Call these while
    /// holding DataStore.Sync.
    /// </summary>
    public static class UserProfile
    {
        private const int MaxHeartRate = 190;

        /// <summary>
        /// Upper bounds of the power zones in percent of FTP, with their colours.
        /// </summary>
        private static readonly (int Percent, string Color)[] PowerZones =
        {
            (55, "9E9E9E"), (75, "2196F3"), (90, "4CAF50"), (105, "FFEB3B"), (120, "FF9800"), (150, "F44336")
        };

        /// <summary>
        /// Upper bounds of the heart rate zones in percent of the maximum heart rate.
        /// </summary>
        private static readonly (int Percent, string Color)[] HeartRateZones =
        {
            (60, "9E9E9E"), (70, "2196F3"), (80, "4CAF50"), (90, "FF9800"), (100, "F44336")
        };

        /// <summary>
        /// Profile parameter of the REST API to the stored field, with the field's kind.
        /// </summary>
        private static readonly Dictionary<string, (string Field, Type Kind)> Parameters = new Dictionary<string, (string, Type)>
        {
            ["username"] = ("username", typeof(string)),
            ["email"] = ("email", typeof(string)),
            ["firstname"] = ("firstName", typeof(string)),
            ["lastname"] = ("lastName", typeof(string)),
            ["birthdate"] = ("birthDate", typeof(string)),
            ["sex"] = ("sex", typeof(string)),
            ["countryid"] = ("countryId", typeof(string)),
            ["units"] = ("units", typeof(string)),
            ["sportid"] = ("sportId", typeof(int)),
            ["weight"] = ("weight", typeof(double)),
            ["height"] = ("height", typeof(int)),
            ["ftp"] = ("ftp", typeof(int)),
            ["skincolor"] = ("skinColor", typeof(string)),
            ["jersey_id"] = ("jerseyId", typeof(int)),
            ["jersey_color"] = ("jerseyColor", typeof(string)),
            ["tutorial_completed"] = ("tutorialCompleted", typeof(bool)),
            ["ride_tutorial_completed"] = ("rideTutorialCompleted", typeof(bool))
        };

        public static JsonObject ToWire(JsonObject user)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            JsonObject subscription = user["subscription"] as JsonObject;
            JsonObject trial = user["trial"] as JsonObject;
            int subscriptionLeft = SecondsLeft(subscription, now);
            int trialLeft = SecondsLeft(trial, now);
            string trialType = (string)trial?["type"];
            bool hasAccess = subscriptionLeft > 0 || trialType == "FIRSTRIDE" || trialLeft > 0;
            int ftp = (int?)user["ftp"] ?? 200;

            return new JsonObject
            {
                ["userid"] = (int)user["id"],
                ["firebaseUID"] = (string)user["firebaseUid"],
                ["created"] = (string)user["created"],
                ["lastupdate"] = (long?)user["lastUpdate"] ?? 0,
                ["username"] = (string)user["username"],
                ["email"] = (string)user["email"],
                ["firstname"] = (string)user["firstName"],
                ["lastname"] = (string)user["lastName"],
                ["birthdate"] = (string)user["birthDate"],
                ["sex"] = (string)user["sex"],
                ["avatar"] = (string)user["avatar"],
                ["countryid"] = (string)user["countryId"],
                ["lang"] = (string)user["lang"],
                ["units"] = (string)user["units"],
                ["weight"] = (double?)user["weight"] ?? 75,
                ["height"] = (int?)user["height"] ?? 180,
                ["ftp"] = ftp,
                ["skincolor"] = (string)user["skinColor"],
                ["jersey_id"] = (int?)user["jerseyId"] ?? 0,
                ["jersey_color"] = (string)user["jerseyColor"],
                ["limited"] = !hasAccess,
                ["emailvalidated"] = (bool?)user["emailValidated"] ?? false,
                ["active"] = (bool?)user["active"] == true ? 1 : 0,
                ["team"] = (string)user["team"],
                ["roles"] = user["roles"]?.DeepClone() ?? new JsonArray(),
                ["zones"] = new JsonObject
                {
                    ["hr"] = Zones(HeartRateZones, MaxHeartRate),
                    ["power"] = Zones(PowerZones, ftp)
                },
                ["subscription"] = new JsonObject
                {
                    ["type"] = (string)subscription?["type"],
                    ["remainingtime"] = subscriptionLeft,
                    ["deviceallowed"] = true,
                    ["pendingsubscriptionintrial"] = false,
                    ["trial"] = new JsonObject
                    {
                        ["type"] = trialType,
                        ["remainingtime"] = trialLeft
                    }
                },
                ["accountset"] = (bool?)user["accountSet"] ?? false,
                ["segmentation_done"] = (bool?)user["segmentationDone"] ?? false,
                ["tutorial_completed"] = (bool?)user["tutorialCompleted"] ?? false,
                ["ride_tutorial_completed"] = (bool?)user["rideTutorialCompleted"] ?? false
            };
        }

        public static int SubscriptionSecondsLeft(JsonObject user)
        {
            return SecondsLeft(user["subscription"] as JsonObject, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        }

        /// <summary>
        /// Stores the profile parameters that are given (others are left as they are) and moves
        /// lastUpdate on. Returns the reason when a value is not acceptable, and then changes
        /// nothing.
        /// </summary>
        public static string Apply(JsonObject user, IDictionary<string, string> parameters)
        {
            var values = new Dictionary<string, JsonNode>();
            foreach (KeyValuePair<string, (string Field, Type Kind)> parameter in Parameters)
            {
                if (!parameters.TryGetValue(parameter.Key, out string text) || text == null)
                {
                    continue;
                }
                JsonNode value = Parse(text.Trim(), parameter.Value.Kind);
                if (value == null && parameter.Value.Kind != typeof(string))
                {
                    return "Not a valid " + parameter.Key + ": " + text;
                }
                values[parameter.Value.Field] = value;
            }

            if (values.TryGetValue("email", out JsonNode email) && !IsEmail((string)email))
            {
                return "Not a valid email: " + email;
            }
            foreach (KeyValuePair<string, JsonNode> value in values)
            {
                user[value.Key] = value.Value;
            }
            Touch(user);
            return null;
        }

        /// <summary>
        /// Marks the user as changed now: lastUpdate becomes the current Unix time, or one more
        /// than before when that is not later.
        /// </summary>
        public static long Touch(JsonObject user)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            long previous = (long?)user["lastUpdate"] ?? 0;
            long lastUpdate = now > previous ? now : previous + 1;
            user["lastUpdate"] = lastUpdate;
            return lastUpdate;
        }

        public static bool IsEmail(string email)
        {
            int at = email?.IndexOf('@') ?? -1;
            return at > 0 && at < email.Length - 1 && !email.Any(char.IsWhiteSpace);
        }

        private static JsonNode Parse(string text, Type kind)
        {
            if (kind == typeof(string))
            {
                return text.Length == 0 ? null : JsonValue.Create(text);
            }
            if (kind == typeof(bool))
            {
                return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase) ? JsonValue.Create(true)
                    : text == "0" || text.Equals("false", StringComparison.OrdinalIgnoreCase) ? JsonValue.Create(false)
                    : null;
            }
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
            {
                return null;
            }
            return kind == typeof(int) ? JsonValue.Create((int)Math.Round(number)) : JsonValue.Create(number);
        }

        private static int SecondsLeft(JsonObject timed, long now)
        {
            long? expiresAt = (long?)timed?["expiresAt"];
            return expiresAt.HasValue ? (int)Math.Max(0, expiresAt.Value - now) : 0;
        }

        private static JsonArray Zones((int Percent, string Color)[] zones, int reference)
        {
            var array = new JsonArray();
            foreach ((int percent, string color) in zones)
            {
                array.Add(new JsonObject { ["color"] = color, ["abs"] = reference * percent / 100 });
            }
            return array;
        }
    }
}
