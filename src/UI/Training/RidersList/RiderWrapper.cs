using Sydenor.Backend.User;
using UnityEngine;

namespace Sydenor.UI.Training.RidersList
{
    /// <summary>
    /// A copy of what the riders list shows of one rider, taken when the list is built, so the list
    /// keeps its rows while the riders move on.
    /// </summary>
    public class RiderWrapper
    {
        public int Id;
        public int UserId;
        public string NameShort;
        public string NameLong;
        public string Team;
        public string CountryCode;
        public string AvatarUrl;
        public UserGender Gender;
        public Color UserColor;
        public double RouteDistance;
    }
}
