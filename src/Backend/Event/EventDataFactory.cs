using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Api;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Event
{
    /// <summary>
    /// Reads the event JSON of the legacy API: {"id", "name", "type" ("race" | "groupride"),
    /// "status" ("planned" | "entering" | "running" | "finished"), "routeid", "routeprofileurl",
    /// "distance" (m), "starttime" (ISO 8601 UTC), "ownername", "owneravatarurl", "capacity",
    /// "smarttrainersonly", "passwordrequired", "isexclusive", "drafting", "laps", "ismultilap",
    /// "allowedlatestartseconds", "freeaccess", "externalregistrationurl", "suitableforcycling",
    /// "suitableforrunning", "forcejerseyid", "racers": [{"userid", "name", "firstname", "lastname",
    /// "teamname", "avatarurl", "status" ("registered" | "running" | "finished"), "countrycode",
    /// "distance", "ftp", "sex", "age", "jerseyid", "skincolor", "jerseycolor"}]}. The registered
    /// rider ids are those of "racers".
    /// </summary>
    public static class EventDataFactory
    {
        public static List<EventData> ParseEventList(IList<object> json)
        {
            return json.ParseList(ParseEvent);
        }

        public static EventData ParseEvent(IDictionary<string, object> json)
        {
            var data = new EventData();
            Fill(data, json);
            return data;
        }

        /// <summary>
        /// Sets the fields of EventData on an event or on a subclass of it.
        /// </summary>
        public static void Fill(EventData data, IDictionary<string, object> json)
        {
            data.Id = JsonConvertor.GetInt(json, "id");
            data.Name = JsonConvertor.GetString(json, "name");
            data.Type = ParseEnum(JsonConvertor.GetString(json, "type"), EventType.Race);
            data.Status = ParseEnum(JsonConvertor.GetString(json, "status"), EventStatus.Planned);
            data.RouteId = JsonConvertor.GetInt(json, "routeid");
            data.RouteProfileUrl = JsonConvertor.GetString(json, "routeprofileurl");
            data.Distance = JsonConvertor.GetFloat(json, "distance");
            data.StartTimeUtc = JsonConvertor.GetDateTimeUtc(json, "starttime");
            data.OwnerName = JsonConvertor.GetString(json, "ownername");
            data.OwnerAvatarUrl = JsonConvertor.GetString(json, "owneravatarurl");
            data.Capacity = JsonConvertor.GetInt(json, "capacity");
            data.SmartTrainersOnly = JsonConvertor.GetBool(json, "smarttrainersonly");
            data.PasswordRequired = JsonConvertor.GetBool(json, "passwordrequired");
            data.IsExclusive = JsonConvertor.GetBool(json, "isexclusive");
            data.Drafting = JsonConvertor.GetBool(json, "drafting");
            data.Laps = JsonConvertor.GetInt(json, "laps", 1);
            data.IsMultiLap = JsonConvertor.GetBool(json, "ismultilap");
            data.AllowedLateStartSeconds = JsonConvertor.GetInt(json, "allowedlatestartseconds");
            data.FreeAccess = JsonConvertor.GetBool(json, "freeaccess");
            data.ExternalRegistrationUrl = JsonConvertor.GetString(json, "externalregistrationurl");
            data.SuitableForCycling = JsonConvertor.GetBool(json, "suitableforcycling");
            data.SuitableForRunning = JsonConvertor.GetBool(json, "suitableforrunning");
            data.ForceJerseyId = JsonConvertor.GetIntNullable(json, "forcejerseyid");
            data.Racers = JsonConvertor.GetJsonArray(json, "racers").ParseList(ParseRider) ?? new List<EventRiderData>();
            data.RacerIds = data.Racers.Select(r => r.UserId).ToList();
        }

        private static EventRiderData ParseRider(IDictionary<string, object> json)
        {
            return new EventRiderData
            {
                UserId = JsonConvertor.GetInt(json, "userid"),
                Name = JsonConvertor.GetString(json, "name"),
                FirstName = JsonConvertor.GetString(json, "firstname"),
                LastName = JsonConvertor.GetString(json, "lastname"),
                TeamName = JsonConvertor.GetString(json, "teamname"),
                AvatarUrl = JsonConvertor.GetString(json, "avatarurl"),
                Status = ParseEnum(JsonConvertor.GetString(json, "status"), EventRiderStatus.Registered),
                CountryCode = JsonConvertor.GetString(json, "countrycode"),
                Distance = JsonConvertor.GetFloat(json, "distance"),
                Ftp = JsonConvertor.GetInt(json, "ftp"),
                Gender = UserDataFactory.ParseGender(JsonConvertor.GetString(json, "sex")),
                Age = JsonConvertor.GetInt(json, "age"),
                JerseyId = JsonConvertor.GetInt(json, "jerseyid"),
                SkinColor = JsonConvertor.GetString(json, "skincolor"),
                JerseyColor = JsonConvertor.GetString(json, "jerseycolor")
            };
        }

        /// <summary>
        /// Matching ignores case; a missing or unknown name gives the default.
        /// </summary>
        public static T ParseEnum<T>(string value, T defaultValue) where T : struct
        {
            if (Enum.TryParse(value, true, out T result) && Enum.IsDefined(typeof(T), result))
            {
                return result;
            }

            return defaultValue;
        }
    }
}
