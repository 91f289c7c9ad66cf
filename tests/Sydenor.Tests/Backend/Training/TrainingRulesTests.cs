using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Drafting;
using Sydenor.Backend.Training.GroupRide;
using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.Training.Route;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Xunit;

namespace Sydenor.Tests.Backend.Training
{
    /// <summary>
    /// The rules under the trainings: the rider's physics and drafting, the teleport check, split
    /// ranks, the magnet gap and the FTP tables. They move the engine's clock, so they run in turn
    /// with the rides.
    /// </summary>
    [Collection(ServerCollection.Name)]
    public class TrainingRulesTests
    {
        [Fact]
        public void PowerMeetsDragRollingAndGravityAndDraftingLowersTheNeededPower()
        {
            var physics = new RiderPhysics(70, BikeType.Road);
            OpposingForce flat = physics.GetOpposingForce(10, 0);
            Assert.Equal(0.5 * 0.45 * 100, flat.Drag, 9);
            Assert.Equal(physics.Mass * RiderPhysics.Gravity * physics.RollingResistanceCoefficient, flat.RollingResistance, 9);
            // At the power the forces take at 10 m/s, 10 m/s is held; uphill or less power slows.
            Assert.Equal(10, physics.CalculateSpeed(10, flat.Total * 10, 0, 0, 5), 6);
            Assert.True(physics.CalculateSpeed(10, flat.Total * 10, 0.05, 0, 5) < 9);
            Assert.Equal(0, physics.CalculateSpeed(1, 0, 0.1, 0, 5));
            Assert.Equal(0.51, physics.GetCw(0.08), 9);

            OpposingForce drafted = physics.GetOpposingForce(10, 0, 1);
            Assert.Equal(flat.Drag * 0.65, drafted.Drag, 9);
            Assert.True(physics.CalculateSpeed(10, flat.Total * 10, 0, 1, 5) > 10);
            var (saving, percent) = new DraftingController(1, physics).GetPowerSaving(1, 0, 10);
            Assert.Equal((flat.Drag - drafted.Drag) * 10, saving, 9);
            Assert.Equal(35 * flat.Drag / flat.Total, percent, 9);
        }

        [Fact]
        public void ARouteRiderMovedBackOrFasterThanTwentyTwoMetresASecondIsMarkedModified()
        {
            var rider = NewRouteRider();
            var modified = 0;
            rider.RouteDistanceModifiedAction += () => modified++;

            UnityEngine.Time.Advance(0.5f);
            rider.Update(0.5);
            rider.RouteDistance += 11;
            rider.Update(1.0);
            Assert.False(rider.RouteDistanceModified);
            rider.RouteDistance += 12;
            rider.Update(1.5);
            Assert.True(rider.RouteDistanceModified);

            var back = NewRouteRider();
            back.RouteDistance = 100;
            back.Update(0.5);
            back.RouteDistance = 50;
            back.Update(1.0);
            Assert.True(back.RouteDistanceModified);
            Assert.Equal(1, modified);
        }

        [Fact]
        public void SplitsArePassedInOrderAndRankedByTimeWithTiesBehindInARace()
        {
            var results = new List<UserSplitResultData> { Result(100), Result(200) };
            Assert.Equal(1, SplitsHelper.GetSplitRank(90, results, true));
            Assert.Equal(1, SplitsHelper.GetSplitRank(100, results, false));
            Assert.Equal(2, SplitsHelper.GetSplitRank(100, results, true));
            Assert.Equal(3, SplitsHelper.GetSplitRank(300, results, false));
            Assert.Equal(1, SplitsHelper.GetSplitRank(300, null, false));

            var splits = new[] { 1000d, 2000, 3000 }.Select(d => new RouteDetailSplitData { Distance = d }).ToList();
            var checker = new SplitsChecker(splits, new List<RouteSplitResultData> { new RouteSplitResultData { Distance = 2000.5, UserResults = results } }, 1500);
            var passed = new List<int>();
            checker.SplitPassed = passed.Add;
            Assert.Equal(1, checker.CurrentSplitIndex);
            checker.Update(1200);
            Assert.Equal(-1, checker.CurrentSplitIndex);
            checker.Update(3000);
            Assert.Equal(new[] { 1, 2 }, passed);
            Assert.Same(results, checker.GetSplitResults(1));
            Assert.Empty(checker.FinishSplitResults);
        }

        [Fact]
        public void TheMagnetTakesForceOffByTheTimeGapToTheLeader()
        {
            var rider = NewRouteRider();
            var leader = NewRouteRider();
            var magnet = new MagnetRealityCalculator(1, leader, new Riders(rider), 0, MagnetRealityCalculator.GetDefaultFrcSpline());
            Assert.Equal(20, magnet.MaxMagnetTimeGap);
            Assert.Equal(1, magnet.ComputeRideReality().ForceReductionCoefficient);

            // The leader passes 100 m at 10 s and 200 m at 20 s; the rider reaches 150 m at 25 s.
            leader.RouteDistance = 100;
            leader.Update(10);
            magnet.ComputeRideReality();
            leader.RouteDistance = 200;
            leader.Update(20);
            rider.RouteDistance = 150;
            rider.Update(25);
            GroupRideReality reality = magnet.ComputeRideReality();
            Assert.Equal(10, reality.TimeGap, 6);
            Assert.Equal(0.6, reality.ForceReductionCoefficient, 6);
            Assert.Equal(60, reality.RealityLevel);
        }

        [Fact]
        public void TheFtpEstimateFollowsTheTablesLessTheErrorWithinTheLimits()
        {
            var man = FtpEstimator.CreateDefaultEstimator(UserGender.Male);
            Assert.Equal(272, man.EstimateFtp(ValuesBufferStatsTimeSpan.TimeSpan20Minutes, 286));
            Assert.Equal((260 + 12 * 8 / 17.0) * 0.95, man.EstimateFtp(ValuesBufferStatsTimeSpan.TimeSpan5Minutes, 330), 9);
            Assert.Equal(500, man.EstimateFtp(ValuesBufferStatsTimeSpan.TimeSpan20Minutes, 900));
            Assert.Equal(50, man.EstimateFtp(ValuesBufferStatsTimeSpan.TimeSpan1Minute, 10));
            Assert.True(double.IsNaN(man.EstimateFtp(ValuesBufferStatsTimeSpan.TimeSpan5Seconds, 300)));
            Assert.Null(FtpEstimator.CreateDefaultEstimator((UserGender)2));
        }

        private static RouteRider NewRouteRider()
        {
            var flat = new[] { 0d, 5000 }.Select(d => new RouteGeometryPointData { Latitude = 50 + d / 1e5, Longitude = 14, Distance = d }).ToList();
            return new RouteRider(new BaseRouteRiderSettings
            {
                Sport = SportProfile.Cycling, BikeType = BikeType.Road, Weight = 70, UserData = new UserData { Id = 1 },
                Route = RouteUtils.TrajectoryForRoute(new RouteDetailData { Geometry = flat })
            });
        }

        private static UserSplitResultData Result(double seconds)
        {
            return new UserSplitResultData { Time = System.TimeSpan.FromSeconds(seconds) };
        }

        private sealed class Riders : IRouteRiderProvider
        {
            private readonly IRouteRider rider;

            public Riders(IRouteRider rider)
            {
                this.rider = rider;
            }

            public IRouteRider GetRider(int userId) => rider;
        }
    }
}
