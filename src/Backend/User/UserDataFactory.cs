/*
 * Builds a UserData from the server's user JSON dictionary, reading each field through
 * JsonConvertor with fallbacks taken from UserData's defaults. Private helpers parse the nested
 * parts: the subscription with its trial, the roles, and the heart-rate and power zones that share
 * one zones object. Enum-like strings are matched exactly and case-sensitively, and any
 * unrecognised value falls back to a fixed result.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Api;
using Sydenor.Backend.User.Subscription;
using PeldaRia.Utils.Units;

namespace Sydenor.Backend.User
{
    public static class UserDataFactory
    {
        public const string TutorialCompletedPropName = "tutorial_completed";
        public const string TutorialRideCompletedPropName = "ride_tutorial_completed";

        public static UserData ParseUser(IDictionary<string, object> json)
        {
            // Both zone lists are read from this one nested object, under the hr and power keys.
            var zones = JsonConvertor.GetJsonObject(json, "zones");

            // Skin and jersey colours use ?? so a null value also yields the default. The country
            // is lower-cased. Only FTP is checked against its range, through
            // MmdFtp.GetValidOrDefault. Active is true only for the integer 1, and emailvalidated
            // defaults to true.
            return new UserData
            {
                Id = JsonConvertor.GetInt(json, "userid"),

                Created = JsonConvertor.GetDateTimeUtc(json, "created"),

                FirebaseUId = JsonConvertor.GetString(json, "firebaseUID"),
                LastUpdate = JsonConvertor.GetLong(json, "lastupdate"),

                Username = JsonConvertor.GetString(json, "username"),

                LastName = JsonConvertor.GetString(json, "lastname"),
                FirstName = JsonConvertor.GetString(json, "firstname"),
                BirthDate = JsonConvertor.GetString(json, "birthdate", UserData.DefaultBirthDate),
                
                Gender = ParseGender(JsonConvertor.GetString(json, "sex", UserData.DefaultSex)),

                AvatarUrl = JsonConvertor.GetString(json, "avatar"),

                CountryCode = JsonConvertor.GetString(json, "countryid", UserData.DefaultCountryId)?.ToLowerInvariant(),

                LanguageCode = JsonConvertor.GetString(json, "lang", "en"),
                UnitSystem = ParseUnitSystem(JsonConvertor.GetString(json, "units")),

                Weight = JsonConvertor.GetFloat(json, "weight", (float)UserData.MmdWeight.Default),
                Height = JsonConvertor.GetInt(json, "height", (int)UserData.MmdHeight.Default),
                Ftp = UserData.MmdFtp.GetValidOrDefault(JsonConvertor.GetInt(json, "ftp", UserData.MmdFtp.Default)),

                SkinColor = JsonConvertor.GetString(json, "skincolor") ?? UserData.DefaultSkinColor,
                JerseyId = JsonConvertor.GetInt(json, "jersey_id", 0),
                JerseyColor = JsonConvertor.GetString(json, "jersey_color") ?? UserData.DefaultJerseyColor,
                IsLimited = JsonConvertor.GetBool(json, "limited"),

                Email = JsonConvertor.GetString(json, "email"),
                EmailVerified = JsonConvertor.GetBool(json, "emailvalidated", true),
                Active = JsonConvertor.GetInt(json, "active") == 1,

                Team = JsonConvertor.GetString(json, "team"),

                Subscription = ParseSubscription(JsonConvertor.GetJsonObject(json, "subscription")),
                Roles = ParseRoles(JsonConvertor.GetJsonArray(json, "roles")),
                HrZones = ParseZones(JsonConvertor.GetJsonArray(zones, "hr")),
                PowerZones = ParseZones(JsonConvertor.GetJsonArray(zones, "power")),

                AccountSet = JsonConvertor.GetBool(json, "accountset"),
                SegmentationDone = JsonConvertor.GetBool(json, "segmentation_done"),
                DashboardTutorialCompleted = JsonConvertor.GetBool(json, TutorialCompletedPropName),
                RideTutorialCompleted = JsonConvertor.GetBool(json, TutorialRideCompletedPropName)
            };
        }

        /// <summary>
        /// Only the exact string "female" maps to Female; anything else, including null or
        /// "Female", gives Male.
        /// </summary>
        public static UserGender ParseGender(string strSex)
        {
            return strSex == "female" ? UserGender.Female : UserGender.Male;
        }

        /// <summary>
        /// Only the exact string "metric" gives Metric; a missing or any other value gives English.
        /// </summary>
        private static UnitSystem ParseUnitSystem(string strSex)
        {
            return strSex == "metric" ? UnitSystem.Metric : UnitSystem.English;
        }

        /// <summary>
        /// Every array element must be a string, or Cast throws InvalidCastException.
        /// </summary>
        private static List<string> ParseRoles(IList<object> json)
        {
            return json.Cast<string>().ToList();
        }

        private static List<UserZoneData> ParseZones(IList<object> json)
        {
            return json.ParseList<UserZoneData>(ParseZone);
        }

        /// <summary>
        /// Value is read from the abs key and serves as the threshold that GetZone compares
        /// against.
        /// </summary>
        private static UserZoneData ParseZone(IDictionary<string, object> json)
        {
            return new UserZoneData
            {
                Color = JsonConvertor.GetString(json, "color"),
                Value = JsonConvertor.GetInt(json, "abs")
            };
        }

        /// <summary>
        /// The trial is read from a nested trial object and written into the Trial instance that
        /// UserSubscriptionData's field initializer already created.
        /// </summary>
        private static UserSubscriptionData ParseSubscription(IDictionary<string, object> json)
        {
            var subscription = new UserSubscriptionData
            {
                Type = ParseSubscriptionType(JsonConvertor.GetString(json, "type")),
                RemainingTime = JsonConvertor.GetInt(json, "remainingtime"),
                DeviceAllowed = JsonConvertor.GetBool(json, "deviceallowed", true),
                PendingSubscription = JsonConvertor.GetBool(json, "pendingsubscriptionintrial"),
            };

            var trial = JsonConvertor.GetJsonObject(json, "trial");
            subscription.Trial.Type = ParseTrialType(JsonConvertor.GetString(trial, "type"));
            subscription.Trial.RemainingTime = JsonConvertor.GetInt(trial, "remainingtime");

            return subscription;
        }

        /// <summary>
        /// Matching is case-sensitive, and unknown or missing types map to None.
        /// </summary>
        private static UserSubscriptionType ParseSubscriptionType(string value)
        {
            switch (value)
            {
                case "STANDARD": return UserSubscriptionType.Standard;
                case "PREMIUM": return UserSubscriptionType.Premium;
                default: return UserSubscriptionType.None;
            }
        }
        
        /// <summary>
        /// A null type string maps to Expired, while an unrecognised non-null string maps to None.
        /// </summary>
        private static UserTrialType ParseTrialType(string value)
        {
            switch (value)
            {
                case null: return UserTrialType.Expired;
                case "FIRSTRIDE": return UserTrialType.FirstRide;
                case "VERIFYEMAIL": return UserTrialType.VerifyEmail;
                case "TRIAL": return UserTrialType.Trial;
                case "TRIAL_DEVICE": return UserTrialType.TrialDevice;
                default: return UserTrialType.None;
            }
        }
    }
}
