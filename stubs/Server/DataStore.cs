// Part of the servers' stand-in: the data it serves, kept in memory, seeded from Data/seed.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Sydenor.Server
{
    /// <summary>
    /// The seed file as one JSON tree; what clients send changes it. JSON nodes are not safe for
    /// use from several threads, so every read and change holds Sync: the handlers do, and a test
    /// that changes the data while the server runs should too.
    /// </summary>
    public class DataStore
    {
        private static readonly JsonSerializerOptions WriteOptions = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        private readonly JsonObject root;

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

        public JsonArray Events
        {
            get { return root["events"].AsArray(); }
        }

        public JsonArray Challenges
        {
            get { return root["challenges"].AsArray(); }
        }

        public JsonArray CareerLevels
        {
            get { return root["careerLevels"].AsArray(); }
        }

        public JsonArray Workouts
        {
            get { return root["workouts"].AsArray(); }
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

        private static JsonObject FindById(JsonArray items, int id)
        {
            return items.OfType<JsonObject>().FirstOrDefault(i => (int?)i["id"] == id);
        }
    }
}
