/*
 * Tests the rider physics and the route rider's check against sudden distance jumps, without
 * riding a training. RiderPhysics is called directly for forces, speed and the air coefficient.
 * The route rider is built on a flat two-point route and updated by hand at rising times while its
 * distance is changed between updates.
 */
using System.Linq;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Xunit;

namespace Sydenor.Tests.Backend.Training
{
    /// <summary>
    /// The rules under the trainings: the rider's physics and the teleport check. They move the
    /// engine's clock, so they run in turn with the rides.
    /// </summary>
    [Collection(ServerCollection.Name)]
    public class TrainingRulesTests
    {
        [Fact]
        public void PowerMeetsDragRollingAndGravity()
        {
            var physics = new RiderPhysics(70, BikeType.Road);
            OpposingForce flat = physics.GetOpposingForce(10, 0);
            // Drag grows with the square of speed: at 10 m/s it is 0.5 × 0.45 × 100 = 22.5.
            Assert.Equal(0.5 * 0.45 * 100, flat.Drag, 9);
            Assert.Equal(physics.Mass * RiderPhysics.Gravity * physics.RollingResistanceCoefficient, flat.RollingResistance, 9);
            // At the power the forces take at 10 m/s, 10 m/s is held; uphill or less power slows.
            Assert.Equal(10, physics.CalculateSpeed(10, flat.Total * 10, 0, 0, 5), 6);
            Assert.True(physics.CalculateSpeed(10, flat.Total * 10, 0.05, 0, 5) < 9);
            // With no power on a 0.1 slope the speed stops at 0 instead of going negative.
            Assert.Equal(0, physics.CalculateSpeed(1, 0, 0.1, 0, 5));
            Assert.Equal(0.51, physics.GetCw(0.08), 9);
        }

        [Fact]
        public void ARouteRiderMovedBackOrFasterThanTwentyTwoMetresASecondIsMarkedModified()
        {
            var rider = NewRouteRider();
            var modified = 0;
            rider.RouteDistanceModifiedAction += () => modified++;

            UnityEngine.Time.Advance(0.5f);
            rider.Update(0.5);
            // 11 m in 0.5 s is 22 m/s, which is not flagged; the next 12 m in 0.5 s is 24 m/s,
            // which is.
            rider.RouteDistance += 11;
            rider.Update(1.0);
            Assert.False(rider.RouteDistanceModified);
            rider.RouteDistance += 12;
            rider.Update(1.5);
            Assert.True(rider.RouteDistanceModified);

            var back = NewRouteRider();
            back.RouteDistance = 100;
            back.Update(0.5);
            // Moving back from 100 m to 50 m is flagged as well.
            back.RouteDistance = 50;
            back.Update(1.0);
            Assert.True(back.RouteDistanceModified);
            // Only the first rider has the handler attached, so its single jump gives exactly one
            // call.
            Assert.Equal(1, modified);
        }

        private static RouteRider NewRouteRider()
        {
            // Two points 5000 m apart, with latitude moving by distance / 1e5 at a fixed
            // longitude, give one straight flat route.
            var flat = new[] { 0d, 5000 }.Select(d => new RouteGeometryPointData { Latitude = 50 + d / 1e5, Longitude = 14, Distance = d }).ToList();
            return new RouteRider(new BaseRouteRiderSettings
            {
                Sport = SportProfile.Cycling, BikeType = BikeType.Road, Weight = 70, UserData = new UserData { Id = 1 },
                Route = RouteUtils.TrajectoryForRoute(new RouteDetailData { Geometry = flat })
            });
        }
    }
}
