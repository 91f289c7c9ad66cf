/*
 * Data holders that describe each kind of rider before it is created. They share sport, bike type
 * and weight. Real-rider settings add the services and user data a live rider needs. Artificial
 * riders add a route, and their subclasses add data for ghosts, network, Strava segment, test and
 * recorded virtual partners. Only VirtualGroupRiderSettings does work: it builds partner and
 * activity data from a group ride's virtual leader.
 */
using PeldaRia.Trajectories;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.TestRider;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Training.LiveSegment;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using UnityEngine;

namespace Sydenor.Backend.Training.Riders.Settings
{
    public class RiderSettings
    {
        public SportProfile Sport;
        public BikeType BikeType;
        public double Weight;
    }

    public class RealRiderSettings : RiderSettings
    {
        private const int DefaultRealRiderId = 1;

        public UserData UserData;
        public DeviceSetManager DeviceSetManager;
        public FtpEstimator FtpEstimator;
        public CareerTrainingSession CareerTrainingSession;
        /// <summary>
        /// The rider id is 1 unless the caller sets another.
        /// </summary>
        public int RiderId = DefaultRealRiderId;
    }

    public class ArtificialRiderSettings : RiderSettings
    {
        public Trajectory Route;
    }
    public class GhostRiderSettings : ArtificialRiderSettings
    {
        public string UserName;
        public UserGender Gender;
        public Color SkinColor;
        public Color UserColor;
        public int JerseyId;
        public double Ftp;
        public string AvatarUrl;
        public int DefaultCadence;
    }

    public class NetRiderSettings : ArtificialRiderSettings
    {
        public int UserId;
        public Network.NetworkRuntimeDataUpdatePeriod RuntimeDataUpdatePeriod;
    }

    public class StravaRiderSettings : ArtificialRiderSettings
    {
        public TrainingLiveSegment Segment { get; set; }
        public LiveSegmentEffort Effort { get; set; }
        public double RealRiderDistanceGap { get; set; }
        public double SpawnDistance { get; set; }
        public UserGender Gender { get; set; }
        public int JerseyId { get; set; }
        public string AvatarUrl { get; set; }
        public Color SkinColor { get; set; }
        public Color UserColor { get; set; }
    }

    public class TestRiderSettings : ArtificialRiderSettings
    {
        public TestRiderData TestRiderData;
    }

    public class VirtualRiderSettings : ArtificialRiderSettings
    {
        public VirtualPartnerData PartnerData;
        public ActivityApiData ActivityData;
    }

    public class VirtualGroupRiderSettings : VirtualRiderSettings
    {
        /// <summary>
        /// The group leader is always a road-bike cyclist. Name, avatar, weight, route id and time
        /// series come from the leader data, and the start time comes from the group ride.
        /// </summary>
        public VirtualGroupRiderSettings(Event.GroupRideData groupRideData, Trajectory route)
        {
            var virtualSettings = groupRideData.VirtualLeaderData.RiderSettings;

            Sport = SportProfile.Cycling;
            BikeType = BikeType.Road;
            // Rider weight comes from the leader's settings Weight, while the activity's
            // UserWeight below comes from its UserData.
            Weight = virtualSettings.Weight;

            Route = route;

            PartnerData = new VirtualPartnerData
            {
                RecordMode = RouteRecordMode.Normal,
                UserName = virtualSettings.UserData.Username,
                UserAvatarUrl = virtualSettings.UserData.AvatarUrl,
            };

            // UserId 0 and Race true are fixed for every group leader, not taken from
            // groupRideData.
            ActivityData = new ActivityApiData
            {
                UserId = 0,
                Race = true,
                RouteId = groupRideData.VirtualLeaderData.RouteId,
                UserWeight = virtualSettings.UserData.Weight,
                Timeseries = groupRideData.VirtualLeaderData.TimeSeries,
                StartTimeUtc = groupRideData.StartTimeUtc
            };
        }
    }

    /// <summary>
    /// Derives from RealRiderSettings, so a route rider carries a route alongside the live rider's
    /// services and id.
    /// </summary>
    public class BaseRouteRiderSettings : RealRiderSettings
    {
        public Trajectory Route { get; set; }
        public int? ForceJerseyId { get; set; }
    }
}
