/*
 * The request body for one analytics post: client and user ids, a timestamp written as
 * "timestamp_micros", optional user properties, and an event list that starts empty.
 * AnalyticEventDao also uses the timestamp as the storage id.
 */
namespace Sydenor.Backend.AnalyticsNew.Model {
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    public class AnalyticEventsContainer {
        [DataMember(Name="client_id")]
        public string ClientId {
            get;
            set;
        }

        [DataMember(Name="user_id")]
        public string UserId {
            get;
            set;
        }

        [DataMember(Name="timestamp_micros")]
        public long TimeStamp {
            get;
            set;
        }

        [DataMember(Name="user_properties")]
        public Dictionary<string, object> UserProperties {
            get;
            set;
        }

        public void AddUserProperty(string key, string value) {
            // The dictionary is created on first use. Each value is wrapped in UserPropertyItem so
            // it serialises as an object with a "value" field. Dictionary.Add throws on a
            // duplicate key.
            UserProperties = UserProperties ?? new Dictionary<string, object>();
            UserProperties.Add(key, new UserPropertyItem(value));
        }

        [DataMember(Name="events")]
        public List<AnalyticEvent> Events {
            get;
            set;
        } = new List<AnalyticEvent>();
    }
}
