/*
 * Serializable user profile, stored locally by UserDao and built from server JSON by
 * UserDataFactory. It holds the defaults used when fields are missing, the valid ranges for
 * weight, height and FTP, and the role names that mark an advanced user. LastUpdate is the
 * timestamp compared when deciding whether local or server data is newer.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Storage;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.Utils;
using PeldaRia.Utils.Units;

namespace Sydenor.Backend.User
{
    [Serializable]
    public class UserData : BaseData
    {
        public const string DefaultSkinColor = "E0AB69";
        public const string DefaultJerseyColor = "FACF05";
        public const string DefaultBirthDate = "1987-01-01";
        public const string DefaultSex = "male";
        public const string DefaultCountryId = "us";
        public const int DefaultSportId = 19;

        /// <summary>
        /// Having any of these roles makes IsAdvancedUser return true.
        /// </summary>
        [NonSerialized]
        public static List<string> AdvancedMemberRoles = new List<string>
        {
            "advanced",
            "admin",
            "manager"
        };

        /// <summary>
        /// Weight bounds in kilograms: 20 to 150, default 75, converted to pounds through
        /// ConvertMass.
        /// </summary>
        [NonSerialized] public static readonly DoubleMinMaxDefault MmdWeight
            = new DoubleMinMaxDefault(20, 150, 75, PeldaRia.Utils.Units.UnitConverter.ConvertMass, Unit.Kilogram, Unit.Pound, 1);

        /// <summary>
        /// Height bounds in centimetres: 100 to 300, default 180, converted to inches through
        /// ConvertLength.
        /// </summary>
        [NonSerialized] public static readonly DoubleMinMaxDefault MmdHeight
            = new DoubleMinMaxDefault(100, 300, 180, PeldaRia.Utils.Units.UnitConverter.ConvertLength, Unit.Centimeter, Unit.Inch);

        /// <summary>
        /// FTP bounds are 50 to 500 with a default of 200; the factory passes parsed FTP through
        /// GetValidOrDefault.
        /// </summary>
        [NonSerialized] public static readonly MinMaxDefault<int> MmdFtp
            = new MinMaxDefault<int>(50, 500, 200);

        /// <summary>
        /// Unix timestamp of the last change. SetLastUpdateAsLocallyChanged advances it on local
        /// edits, and UserManager compares it with the server's value to decide which side wins.
        /// </summary>
        public long LastUpdate;

        public string FirebaseUId;

        public string Username;
        public string FirstName;
        public string LastName;
        public string BirthDate;
        public UserGender Gender;
        public string AvatarUrl;

        public string Email;
        public bool EmailVerified;
        public bool Active;

        public string CountryCode;

        public string LanguageCode;
        public UnitSystem UnitSystem;

        public float Weight;
        public int Height;
        public int Ftp;

        public string SkinColor = DefaultSkinColor;
        public int JerseyId;
        public string JerseyColor = DefaultJerseyColor;
        public bool IsLimited;

        public List<string> Roles;
        public List<UserZoneData> HrZones;
        public List<UserZoneData> PowerZones;

        public UserSubscriptionData Subscription;
        public string Team;

        /// <summary>
        /// These true defaults apply only to instances built without the factory, because ParseUser
        /// always assigns these flags from JSON.
        /// </summary>
        public bool AccountSet = true;
        public bool DashboardTutorialCompleted = true;
        public bool RideTutorialCompleted = true;
        public bool SegmentationDone;

        public DateTime Created;
    }
}
