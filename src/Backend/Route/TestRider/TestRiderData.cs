/*
 * Holds one test rider's profile, colours, bike type and recorded power and cadence samples for a
 * route; the bike type is Road unless set otherwise.
 */
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using UnityEngine;

namespace Sydenor.Backend.Route.TestRider
{
    public class TestRiderData
    {
        public int UserId;
        public string UserName;
        public UserGender Gender;
        public string CountryCode;
        public Color SkinColor;
        public Color UserColor;
        public BikeType BikeType = BikeType.Road;
        public TestRiderSamples PowerSamples;
        public TestRiderSamples CadenceSamples;
        public double RouteDistance;
    }
}
