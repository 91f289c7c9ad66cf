using System;
using MPCommon.Messages;
using PeldaRia.Trajectories;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.Core;
using Sydenor.Backend.Network;
using Sydenor.Backend.Route;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.User;
using UnityEngine;

namespace Sydenor.Backend.Training.Riders
{
    /// <summary>
    /// Another user riding the same route, seen through the multiplayer server: who it is comes
    /// from its RiderInfo, its values from the runtime data the network controller hands on.
    /// Between two updates the rider moves on at its last speed, for at most two expected update
    /// periods, and is eased toward that position rather than jumping.
    /// </summary>
    public class NetRider : Rider, IRouteRider
    {
        /// <summary>
        /// Expected update period when nothing else is known, seconds.
        /// </summary>
        private const double DefaultDataPeriod = 1.0;

        /// <summary>
        /// A position further than this from the shown one is taken at once.
        /// </summary>
        private const double SnapDistance = 50.0;

        /// <summary>
        /// Share of the gap to the predicted position closed per second.
        /// </summary>
        private const double EasingRate = 3.0;

        private readonly NetworkRuntimeDataUpdatePeriod updatePeriod;
        private readonly string firstname;
        private readonly string lastname;

        private int lapCount = 1;
        private double lapLength;
        private double power = double.NaN;
        private double cadence = double.NaN;
        private double receivedDistance;
        private TimeSpan lastNetworkUpdate;

        public NetRider(NetRiderSettings settings, RiderInfo info) : base(settings)
        {
            Route = settings.Route;
            updatePeriod = settings.RuntimeDataUpdatePeriod;
            lapLength = Route?.Length ?? 0;

            UserId = settings.UserId;
            Username = info.Username;
            firstname = info.Firstname;
            lastname = info.Lastname;
            Gender = info.Gender == RiderGender.Female ? UserGender.Female : UserGender.Male;
            UserColor = ToColor(info.Color);
            SkinColor = ToColor(info.ColorSkin);
            JerseyId = info.JerseyId;
            Weight = info.Weight;
            Ftp = info.Ftp;
            AvatarUrl = info.AvatarUrl;
            CountryCode = info.CountryCode;
            Team = info.Team;
            CareerLevelIndex = info.CareerLevelIndex == byte.MaxValue ? -1 : info.CareerLevelIndex;

            FinishTime = RouteFinishTime.InvalidFinishTime;
            lastNetworkUpdate = Clock.Now;
        }

        public event Action<IRouteRider> FinishLineCrossed = _ => { };

        public new int Id
        {
            get => riderId;
            set => riderId = value;
        }

        /// <summary>
        /// Real names are shown when the server sent them (external races).
        /// </summary>
        public override string NameShort => HasRealName
            ? RiderNameFormatter.FormatName(RiderDisplayStyle.NameShort, Username, firstname, lastname)
            : Username;

        public override string NameLong => HasRealName
            ? RiderNameFormatter.FormatName(RiderDisplayStyle.NameLong, Username, firstname, lastname)
            : Username;

        public RiderStatus Status { get; set; }

        public bool ReceivedRuntimeData { get; private set; }

        public TimeSpan TimeSinceLastNetworkUpdate => Clock.Now - lastNetworkUpdate;

        /// <summary>
        /// Seconds between two runtime updates of this rider, as UpdateExpectedDataRate last found.
        /// </summary>
        public double ExpectedDataPeriod { get; private set; } = DefaultDataPeriod;

        public Trajectory Route { get; }

        public double RouteDistance { get; set; }

        public double LapDistance => lapCount > 1 ? MultiLapRouteUtils.GetLapDistance(RouteDistance, lapLength) : RouteDistance;

        public int JerseyId { get; }

        public bool IsAtFinish => Status == RiderStatus.Finished || (Route != null && RouteDistance >= Route.Length);

        public double FinishTime { get; private set; }

        public bool HiddenInRiderListViews { get; set; }

        private bool HasRealName => !string.IsNullOrEmpty(firstname) || !string.IsNullOrEmpty(lastname);

        public void UpdateRuntimeData(RiderRuntimeData data)
        {
            Status = data.Status;
            power = data.Power;
            cadence = data.Cadence;
            Speed = data.Speed;
            receivedDistance = data.Distance;
            lastNetworkUpdate = Clock.Now;

            // The first data places the rider where it is.
            if (!ReceivedRuntimeData)
            {
                ReceivedRuntimeData = true;
                RouteDistance = receivedDistance;
            }
        }

        /// <summary>
        /// The server sends the riders nearest to the main rider at the high rate, as many as fit
        /// in the high-rate packets, and the others at the low rate; ranks tell which is which.
        /// </summary>
        public void UpdateExpectedDataRate(IRouteRider mainRider)
        {
            if (updatePeriod == null)
            {
                ExpectedDataPeriod = DefaultDataPeriod;
                return;
            }

            var highRateRiders = NetworkRuntimeDataUpdatePeriod.HighRatePacketCount * updatePeriod.DataCountPerPacket;
            var highRate = highRateRiders == 0 || mainRider == null || Math.Abs(NetRank - mainRider.NetRank) * 2 <= highRateRiders;
            ExpectedDataPeriod = highRate ? updatePeriod.HighRatePeriod : Math.Max(updatePeriod.LowRatePeriod, updatePeriod.HighRatePeriod);
        }

        public void BackToStart()
        {
            RouteDistance = 0.0;
            FinishTime = RouteFinishTime.InvalidFinishTime;
        }

        public void SetMultiLap(int lapCount, double lapLength)
        {
            this.lapCount = lapCount;
            this.lapLength = lapLength;
        }

        public override bool SupportAttribute(SydenorAttribute attribute)
        {
            return attribute == SydenorAttribute.Power || attribute == SydenorAttribute.Cadence ||
                   attribute == SydenorAttribute.Speed || attribute == SydenorAttribute.Distance;
        }

        public override double GetCurrentValue(SydenorAttribute attribute)
        {
            switch (attribute)
            {
                case SydenorAttribute.Power:
                    return power;
                case SydenorAttribute.Cadence:
                    return cadence;
                case SydenorAttribute.Speed:
                    return Speed;
                case SydenorAttribute.Distance:
                    return RouteDistance;
                case SydenorAttribute.Latitude:
                    return Route?.GetLatLon(RouteDistance).x ?? double.NaN;
                case SydenorAttribute.Longitude:
                    return Route?.GetLatLon(RouteDistance).y ?? double.NaN;
                default:
                    return double.NaN;
            }
        }

        protected override void UpdateCurrentValues(double deltaTime, double deltaTrainingTime)
        {
            if (!ReceivedRuntimeData)
            {
                return;
            }

            var predicted = receivedDistance;
            if (Status == RiderStatus.Running)
            {
                var extrapolation = Math.Min(TimeSinceLastNetworkUpdate.TotalSeconds, 2 * ExpectedDataPeriod);
                predicted += Speed * extrapolation;
            }

            var previousRouteDistance = RouteDistance;
            if (Math.Abs(predicted - RouteDistance) > SnapDistance)
            {
                RouteDistance = predicted;
            }
            else
            {
                RouteDistance += (predicted - RouteDistance) * Math.Min(1.0, deltaTime * EasingRate);
            }

            if (Route != null)
            {
                RouteDistance = Math.Clamp(RouteDistance, 0, Route.Length);
            }

            if (FinishTime == RouteFinishTime.InvalidFinishTime && IsAtFinish && previousRouteDistance <= RouteDistance)
            {
                FinishTime = TrainingTime + StartTimeOffset;
                FinishLineCrossed(this);
            }
        }

        private static Color ToColor(MPColor color)
        {
            return new Color(color.R / 255f, color.G / 255f, color.B / 255f);
        }
    }
}
