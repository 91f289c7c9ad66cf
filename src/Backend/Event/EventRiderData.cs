/*
 * Plain data record for one rider in an event: identity, names, team, avatar, status, country,
 * distance, FTP, gender, age, jersey and colours, all public fields without behaviour.
 */
using MPCommon;
using Sydenor.Backend.User;
using UnityEngine;

namespace Sydenor.Backend.Event
{
    public class EventRiderData
    {
        public int UserId;

        public string Name;
        public string FirstName;
        public string LastName;

        public string TeamName;

        public string AvatarUrl;
        public EventRiderStatus Status;

        public string CountryCode;
        public double Distance;
        public int Ftp;
        public UserGender Gender;
        public int Age;
        public int JerseyId;

        public string SkinColor;
        public string JerseyColor;
    }
}
