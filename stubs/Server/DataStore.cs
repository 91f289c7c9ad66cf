// Part of the servers' stand-in: the data it serves, kept in memory, seeded from Data/seed.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Sydenor.Server
{
    /// <summary>
    /// The seed file as one JSON tree; what clients send changes it. JSON nodes are not safe for
    /// use from several threads, so every read and change holds Sync: the handlers do, and a test
    /// that changes the data while the server runs should too.
    /// A user is also the account the sign-in stand-in signs in to (email, password, firebaseUid).
    /// Its "subscription" and "trial" are null (unpaid, no trial time) unless a test's own call
    /// sets them (SetSubscription, SetTrial) or lets a store purchase through (AcceptStorePurchases).
    /// </summary>
    public class DataStore
    {
        private const string UidLetters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        private static readonly JsonSerializerOptions WriteOptions = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        private readonly JsonObject root;

        /// <summary>
        /// Refresh tokens of the sign-in service and of the OAuth2 endpoint: token to user id.
        /// </summary>
        private readonly Dictionary<string, int> refreshTokens = new Dictionary<string, int>();

        /// <summary>
        /// Persistence tokens of /auth/persist: token to user id.
        /// </summary>
        private readonly Dictionary<string, int> persistenceTokens = new Dictionary<string, int>();

        /// <summary>
        /// How many times each user's tokens were revoked: an ID token carries the count of its
        /// issue and is refused once it is behind.
        /// </summary>
        private readonly Dictionary<int, int> revocations = new Dictionary<int, int>();

        private DataStore(JsonObject root)
        {
            this.root = root;
        }

        public object Sync { get; } = new object();

        public static string SeedPath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Data", "seed.json"); }
        }

        public JsonArray Users
        {
            get { return root["users"].AsArray(); }
        }

        /// <summary>
        /// Voucher campaigns: {"id", "trialDays", "expired"}.
        /// </summary>
        public JsonArray Campaigns
        {
            get { return root["campaigns"].AsArray(); }
        }

        /// <summary>
        /// False (the default) answers every store subscription bind as not verified; only a test
        /// sets it, so that a purchase its billing stand-in let through also binds.
        /// </summary>
        public bool AcceptStorePurchases { get; set; }

        /// <summary>
        /// The bodies the analytics collect endpoint took (AnalyticsEndpoints), oldest first.
        /// </summary>
        public JsonArray AnalyticsCollected { get; } = new JsonArray();

        /// <summary>
        /// Set by a test: the collect endpoint answers as if it were not there.
        /// </summary>
        public bool AnalyticsDown { get; set; }

        /// <summary>
        /// Set by a test: activity imports keep no ride and their processes end Failed
        /// (ActivityEndpoints).
        /// </summary>
        public bool ImportsFail { get; set; }

        public JsonArray DefaultFeatures
        {
            get { return root["defaultFeatures"].AsArray(); }
        }

        /// <summary>
        /// The CDN's app-versions.json: an entry per platform with latest_version,
        /// minimal_version, install_url and release_notes.
        /// </summary>
        public JsonObject AppVersions
        {
            get { return root["appVersions"].AsObject(); }
        }

        /// <summary>
        /// The CDN's contact/support_contact.json.
        /// </summary>
        public JsonObject SupportContact
        {
            get { return root["supportContact"].AsObject(); }
        }

        public JsonObject GeoIp
        {
            get { return root["geoIp"].AsObject(); }
        }

        public JsonArray Routes
        {
            get { return root["routes"].AsArray(); }
        }

        /// <summary>
        /// Route categories in the wire form of /route/categories; "favourites" marks the one that
        /// lists a user's favourite routes and is only listed while there are some.
        /// </summary>
        public JsonArray RouteCategories
        {
            get { return root["routeCategories"].AsArray(); }
        }

        /// <summary>
        /// The gateway's personal (trial) challenge with its tasks; "completed" maps a user id to
        /// the ids of the tasks the user completed.
        /// </summary>
        public JsonObject TrialChallenge
        {
            get { return root["trialChallenge"].AsObject(); }
        }

        public JsonArray Events
        {
            get { return root["events"].AsArray(); }
        }

        public JsonArray Challenges
        {
            get { return root["challenges"].AsArray(); }
        }

        /// <summary>
        /// Jerseys {"id", "name", "careerLevel"} (see ArEndpoints).
        /// </summary>
        public JsonArray Jerseys
        {
            get { return root["jerseys"].AsArray(); }
        }

        /// <summary>
        /// The CDN's career/levels.json: main levels {"id" (holding "mainlevel"), "title", "color",
        /// "badge", "sublevels": [{"id", "sydenorPoints", "badge"}]}, in ascending order of points.
        /// </summary>
        public JsonArray CareerLevels
        {
            get { return root["careerLevels"].AsArray(); }
        }

        /// <summary>
        /// {"levels": riders per level, "percentiles": 100 point thresholds, highest first}.
        /// </summary>
        public JsonObject CareerHistogram
        {
            get { return root["careerHistogram"].AsObject(); }
        }

        /// <summary>
        /// Achievement definitions; a user's progress is in the user's "career"."achievements" by id.
        /// </summary>
        public JsonArray CareerAchievements
        {
            get { return root["careerAchievements"].AsArray(); }
        }

        /// <summary>
        /// Workout categories as the client lists them; "lists" marks the user's own lists
        /// ("favourites", "own") that hold no workouts of their own.
        /// </summary>
        public JsonArray WorkoutCategories
        {
            get { return root["workoutCategories"].AsArray(); }
        }

        /// <summary>
        /// Workouts in the REST API's fields, with "kind" (WorkoutKind), "categories" (ids) and
        /// "favouriteOf" (user ids) kept by the server; a user's own workout has the user as
        /// author_id.
        /// </summary>
        public JsonArray Workouts
        {
            get { return root["workouts"].AsArray(); }
        }

        /// <summary>
        /// Rides of workouts: {"id", "userId", "workoutId", "date", "duration", "tss", "if"}.
        /// </summary>
        public JsonArray WorkoutEfforts
        {
            get { return root["workoutEfforts"].AsArray(); }
        }

        /// <summary>
        /// The planned TrainingPeaks workouts of the day of users whose "trainingPeaksConnected"
        /// is true: {"id", "userId", "completed", "ftp_tp", "supported", "interval"}.
        /// </summary>
        public JsonArray TrainingPeaksWorkouts
        {
            get { return root["trainingPeaksWorkouts"].AsArray(); }
        }

        /// <summary>
        /// {"categories", "parts", "presets"} of the avatar service; a user's setup is the user's
        /// "avatarSetup" (the user's "avatar" is the profile picture).
        /// </summary>
        public JsonObject Avatar
        {
            get { return root["avatar"].AsObject(); }
        }

        public static DataStore Load(string seedPath)
        {
            return new DataStore(JsonNode.Parse(File.ReadAllText(seedPath)).AsObject());
        }

        public JsonObject FindUser(int id)
        {
            lock (Sync)
            {
                return FindById(Users, id);
            }
        }

        public JsonObject FindUserByEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return null;
            }
            lock (Sync)
            {
                return Users.OfType<JsonObject>().FirstOrDefault(u => string.Equals((string)u["email"], email.Trim(), StringComparison.OrdinalIgnoreCase));
            }
        }

        public JsonObject FindUserByFirebaseUid(string uid)
        {
            if (string.IsNullOrEmpty(uid))
            {
                return null;
            }
            lock (Sync)
            {
                return Users.OfType<JsonObject>().FirstOrDefault(u => (string)u["firebaseUid"] == uid);
            }
        }

        public JsonObject FindUserByUsername(string username)
        {
            if (string.IsNullOrWhiteSpace(username))
            {
                return null;
            }
            lock (Sync)
            {
                return Users.OfType<JsonObject>().FirstOrDefault(u => string.Equals((string)u["username"], username.Trim(), StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// A new account with the profile of a new user: no username, account not set up, unpaid
        /// and without trial time.
        /// </summary>
        public JsonObject CreateUser(string email, string password)
        {
            lock (Sync)
            {
                int id = Users.OfType<JsonObject>().Select(u => (int)u["id"]).DefaultIfEmpty(0).Max() + 1;
                long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                var user = new JsonObject
                {
                    ["id"] = id,
                    ["firebaseUid"] = NewUid(),
                    ["email"] = email.Trim(),
                    ["password"] = password,
                    ["username"] = null,
                    ["firstName"] = null,
                    ["lastName"] = null,
                    ["birthDate"] = null,
                    ["sex"] = null,
                    ["countryId"] = null,
                    ["lang"] = "en",
                    ["units"] = "metric",
                    ["weight"] = 75.0,
                    ["height"] = 180,
                    ["ftp"] = 200,
                    ["emailValidated"] = false,
                    ["active"] = false,
                    ["accountSet"] = false,
                    ["segmentationDone"] = false,
                    ["tutorialCompleted"] = false,
                    ["rideTutorialCompleted"] = false,
                    ["roles"] = new JsonArray(),
                    ["created"] = DateTimeOffset.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"),
                    ["lastUpdate"] = now,
                    ["subscription"] = null,
                    ["trial"] = null,
                    ["features"] = DefaultFeatures.DeepClone()
                };
                Users.Add(user);
                return user;
            }
        }

        /// <summary>
        /// Test-only: gives the user a subscription ("STANDARD" or "PREMIUM") that runs out after
        /// the given time; null type takes it away.
        /// </summary>
        public void SetSubscription(int userId, string type, TimeSpan remaining)
        {
            SetTimed(userId, "subscription", type, remaining);
        }

        /// <summary>
        /// Test-only: gives the user a trial ("TRIAL", "TRIAL_DEVICE", "FIRSTRIDE", "VERIFYEMAIL")
        /// that runs out after the given time; null type takes it away.
        /// </summary>
        public void SetTrial(int userId, string type, TimeSpan remaining)
        {
            SetTimed(userId, "trial", type, remaining);
        }

        /// <summary>
        /// Test-only: revokes the user's sessions, as the servers do when an account must sign in
        /// again: its ID, refresh and persistence tokens issued so far are refused.
        /// </summary>
        public void RevokeTokens(int userId)
        {
            lock (Sync)
            {
                revocations[userId] = Revocations(userId) + 1;
                foreach (Dictionary<string, int> tokens in new[] { refreshTokens, persistenceTokens })
                {
                    foreach (string token in tokens.Where(t => t.Value == userId).Select(t => t.Key).ToList())
                    {
                        tokens.Remove(token);
                    }
                }
            }
        }

        public int Revocations(int userId)
        {
            lock (Sync)
            {
                return revocations.TryGetValue(userId, out int count) ? count : 0;
            }
        }

        public string NewRefreshToken(int userId)
        {
            return NewToken(refreshTokens, userId);
        }

        /// <summary>
        /// The user of a refresh token, null when the token is not known.
        /// </summary>
        public JsonObject UserOfRefreshToken(string token)
        {
            return UserOfToken(refreshTokens, token);
        }

        public string NewPersistenceToken(int userId)
        {
            return NewToken(persistenceTokens, userId);
        }

        public JsonObject UserOfPersistenceToken(string token)
        {
            return UserOfToken(persistenceTokens, token);
        }

        public JsonObject FindWorkout(int id)
        {
            lock (Sync)
            {
                return FindById(Workouts, id);
            }
        }

        public JsonObject FindRoute(int id)
        {
            lock (Sync)
            {
                return FindById(Routes, id);
            }
        }

        public JsonObject FindEvent(int id)
        {
            lock (Sync)
            {
                return FindById(Events, id);
            }
        }

        /// <summary>
        /// The user's feature flag names; the default ones when there is no user or no such user.
        /// </summary>
        public List<string> FeaturesOf(int? userId)
        {
            lock (Sync)
            {
                JsonObject user = userId.HasValue ? FindById(Users, userId.Value) : null;
                JsonArray features = user?["features"]?.AsArray() ?? DefaultFeatures;
                return features.Select(f => f.GetValue<string>()).ToList();
            }
        }

        /// <summary>
        /// The node as JSON text, read under the lock.
        /// </summary>
        public string ToJson(JsonNode node)
        {
            lock (Sync)
            {
                return node.ToJsonString(WriteOptions);
            }
        }

        private void SetTimed(int userId, string field, string type, TimeSpan remaining)
        {
            lock (Sync)
            {
                JsonObject user = FindById(Users, userId) ?? throw new ArgumentException("No user " + userId, nameof(userId));
                user[field] = type == null ? null : new JsonObject
                {
                    ["type"] = type,
                    ["expiresAt"] = DateTimeOffset.UtcNow.Add(remaining).ToUnixTimeSeconds()
                };
            }
        }

        private string NewToken(Dictionary<string, int> tokens, int userId)
        {
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
            lock (Sync)
            {
                tokens[token] = userId;
            }
            return token;
        }

        private JsonObject UserOfToken(Dictionary<string, int> tokens, string token)
        {
            lock (Sync)
            {
                return token != null && tokens.TryGetValue(token, out int userId) ? FindById(Users, userId) : null;
            }
        }

        private static string NewUid()
        {
            var uid = new StringBuilder();
            foreach (byte b in RandomNumberGenerator.GetBytes(28))
            {
                uid.Append(UidLetters[b % UidLetters.Length]);
            }
            return uid.ToString();
        }

        private static JsonObject FindById(JsonArray items, int id)
        {
            return items.OfType<JsonObject>().FirstOrDefault(i => (int?)i["id"] == id);
        }
    }
}
