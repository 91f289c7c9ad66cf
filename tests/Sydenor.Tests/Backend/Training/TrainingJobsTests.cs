/*
 * Rides full trainings against the test server and the ANT test trainer: route rides, virtual
 * partners, ghost riders, segment riders, drafting, magnet group rides, time trials, warm-ups and
 * FTP estimates. Each test signs in through TrainingJobTest with a fixed trainer power, builds a
 * training with TrainingManager, starts it and advances it with Ride in steps of 0.5 s of engine
 * time. Commands sent back to the trainer arrive asynchronously, so they are awaited with
 * WaitUntil, often with Update called inside the poll so a frame can resend them. Two nested
 * classes do what the training screen's controllers do.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ANT_Managed_Library;
using Sydenor.Backend;
using PeldaRia.AR;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Device;
using Sydenor.Backend.Event;
using Sydenor.Backend.LiveSegment;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.GroupRide;
using Sydenor.Backend.Training.LiveSegment;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.Training.Riders.VirtualPartner;
using Sydenor.Backend.Training.Riders.Checkers;
using Sydenor.Backend.Training.Route;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Training.GhostRiders;
using Sydenor.UI.Training.LiveSegment;
using UnityEngine;
using Xunit;

namespace Sydenor.Tests.Backend.Training
{
    [Collection(ServerCollection.Name)]
    public class TrainingJobsTests : TrainingJobTest
    {
        public TrainingJobsTests(ServerFixture server) : base(server)
        {
        }

        [Fact]
        public async Task ARouteRideStartsWithPowerMovesByThePhysicsSendsTheSlopeAndFinishesAtTheRouteEnd()
        {
            TrainingManager trainings = await SignInWithTrainerAsync(0);
            var route = await container.GetInstance<RouteManager>().GetFreshRouteDetailAsync(12);
            var training = trainings.CreateRouteTraining(route, SportProfile.Cycling, BikeType.Road, false, Guid.NewGuid());
            var rider = training.MainRider;
            // With a 1 s window the checker starts the training once it sees activity; at 0 W,
            // CheckActivity only prepares it.
            var moving = new MovingChecker(rider, devices, TimeSpan.FromSeconds(1));
            moving.ActivityChangedAction = active => training.Start();
            moving.CheckActivity();
            Assert.True(training.IsPrepared);
            AntStandIn.Trainer.Power = 300;
            // CheckActivity runs only when called, so it is polled until the 300 W power makes the
            // checker start the training.
            WaitUntil(() => { moving.CheckActivity(); return training.IsRunning; }, "the start");
            rider.FinishLineCrossed += _ => training.Finish();

            // The second Ride stops as soon as the distance grows, which is after exactly one
            // frame, so a single 0.5 s step can be checked against the physics.
            Ride(training.Update, () => rider.Distance > 100);
            var (speed, distance, climb) = (rider.Speed, rider.Distance, rider.Climb);
            Ride(training.Update, () => rider.Distance > distance);
            // The mass is the signed-in rider's 62 kg plus the road bike's weight.
            Assert.Equal(62 + BikeType.Road.BikeWeight(), rider.PhysicalModel.Mass);
            // The new speed must be what CalculateSpeed gives from the previous speed at 300 W on
            // a 0.035 slope over 0.5 s; distance then grows by speed × 0.5, and climb grows by
            // 0.035 times that.
            Assert.Equal(rider.PhysicalModel.CalculateSpeed(speed, 300, 0.035, 0, 0.5), rider.Speed, 9);
            Assert.Equal(distance + rider.Speed * 0.5, rider.Distance, 9);
            Assert.Equal(climb + 0.035 * rider.Speed * 0.5, rider.Climb, 6);
            // The trainer receives the slope as a grade in percent, so 0.035 arrives as 3.5.
            WaitUntil(() => AntStandIn.Trainer.Mode == TrainerMode.Simulation && Math.Abs(AntStandIn.Trainer.Grade - 3.5) < 0.01, "the slope");
            // While paused, total time keeps counting but the rider does not move, and the trainer
            // is sent 0.5 %.
            training.Pause();
            var total = training.TotalTime;
            Ride(training.Update, () => training.TotalTime >= total + 1);
            WaitUntil(() => Math.Abs(AntStandIn.Trainer.Grade - 0.5) < 0.01, "the pause slope");
            Assert.Equal(distance + rider.Speed * 0.5, rider.Distance, 9);
            training.Resume();

            // FinishLineCrossed calls Finish, so IsFinished turns true at the route end, and the
            // finished training leaves the manager's list.
            Ride(training.Update, () => training.IsFinished);
            Assert.True(rider.IsAtFinish);
            Assert.Equal(3000, rider.RouteDistance);
            Assert.Equal(120, rider.Climb, 6);
            Assert.Empty(trainings.Trainings);
            Assert.Equal(12, training.CreateActivity().RouteId);
        }

        [Fact]
        public async Task AChosenVirtualPartnerReplaysItsRecordedRideBesideTheRider()
        {
            TrainingManager trainings = await SignInWithTrainerAsync(300);
            var route = await container.GetInstance<RouteManager>().GetFreshRouteDetailAsync(11);
            var partners = new VirtualPartnerManager(container.GetInstance<IUserManager>());
            // The first partner matching the filter is saved as chosen for this route, so the
            // following load returns exactly that one partner together with its recorded activity.
            partners.SaveChosenVirtualPartners(11, (await VirtualPartnerManager.GetVirtualPartners(11, VirtualPartnerFilterHelper.Create("tomas"), 1, 0)).ToList());
            var (partner, ride) = (await partners.LoadVirtualPartnersAndActivities(11, CancellationToken.None)).Data.Single();
            var training = trainings.CreateRouteTraining(route, SportProfile.Cycling, BikeType.Road, false, Guid.NewGuid());
            training.AddVirtualRider(new VirtualRider(new VirtualRiderSettings
            {
                Sport = SportProfile.Cycling, BikeType = BikeType.Road, Weight = ride.UserWeight, Route = training.Route, PartnerData = partner, ActivityData = ride
            }));
            var replay = training.VirtualRiders.Values.Single();
            training.Start();

            // Stopping at 5.5 s, halfway between the record's samples at 5 s and 6 s, shows that
            // the replay interpolates linearly between them.
            Ride(training.Update, () => training.Time >= 5.5);
            Assert.Equal("tomas.berg", replay.NameShort);
            // Tomas's record rode 51.3 m in its first 5 s and 61.8 m in 6 s; the replay starts with a sample at 0 m.
            Assert.Equal((51.3 + 61.8) / 2, replay.RouteDistance, 6);
            // The replay gets its own rider id, distinct from the main rider's.
            Assert.NotEqual(replay.Id, training.MainRider.Id);
        }

        [Fact]
        public async Task GhostRidersKeepBesideTheRiderAndTheLastGoWhenFewerAreWanted()
        {
            TrainingManager trainings = await SignInWithTrainerAsync(200);
            var route = await container.GetInstance<RouteManager>().GetFreshRouteDetailAsync(11);
            var training = trainings.CreateRouteTraining(route, SportProfile.Cycling, BikeType.Road, false, Guid.NewGuid());
            // The controller is asked to keep three ghosts; its Update, called after every
            // training frame, adds them to the training.
            var ghosts = new GhostRiders(training) { GhostRidersCount = 3 };
            training.Start();

            Ride(() => { training.Update(); ghosts.Update(); }, () => training.Time >= 120);
            Assert.Equal(3, training.GhostRiders.Count);
            Assert.All(training.GhostRiders.Values, ghost =>
            {
                // After 120 s at 200 W, each ghost must stay within 30 m of the rider and ride
                // within 20 % of 200 W.
                Assert.InRange(ghost.RouteDistance - training.MainRider.RouteDistance, -30, 30);
                Assert.InRange(ghost.Power, 160, 240);
            });
            // Lowering the count to 1 must keep only the ghost with the smallest id after the next
            // Update.
            var first = training.GhostRiders.Keys.Min();
            ghosts.GhostRidersCount = 1;
            ghosts.Update();
            Assert.Equal(new[] { first }, training.GhostRiders.Keys);
        }

        [Fact]
        public async Task AStravaSegmentRiderReplaysTheQueensEffortFromTheSegmentStart()
        {
            TrainingManager trainings = await SignInWithTrainerAsync(300);
            var route = await container.GetInstance<RouteManager>().GetFreshRouteDetailAsync(12);
            LiveSegmentItem climb = (await container.GetInstance<ILiveSegmentManager>().GetLiveSegmentsAsync(12)).Segments.Single();
            var training = trainings.CreateRouteTraining(route, SportProfile.Cycling, BikeType.Road, false, Guid.NewGuid());
            // StartDistance is the route distance of the route point closest to the segment's
            // start coordinates.
            var segment = new TrainingLiveSegment { Data = climb, StartDistance = training.Route.FindClosestPoint(climb.Start.Latitude, climb.Start.Longitude, out _) };
            training.Start();

            // As the screen's live segments controller does when the rider enters the segment.
            Ride(training.Update, () => training.MainRider.RouteDistance > segment.StartDistance);
            // The segment rider is created only once the rider has passed the segment start, and
            // it is given the training time at that moment, so its replay is timed from there.
            StravaRider queen = StravaRidersFactory.CreateQom(training.MainRider, segment, 30);
            training.AddStravaRider(queen);
            queen.TrainingTimeAtSegmentStart = training.Time;
            queen.ControlledBySegment = true;
            var start = training.Time;
            Ride(training.Update, () => training.Time >= start + 70);
            Assert.Equal(("QOM", "Eva"), (queen.NameShort, queen.NameLong));
            // 70 s after the segment start the replay stands exactly 500 m past it, and it reaches
            // the segment finish at 140 s.
            Assert.Equal(segment.StartDistance + 500, queen.RouteDistance, 6);
            Ride(training.Update, () => queen.IsAtSegmentFinish);
            Assert.Equal(start + 140, training.Time, 6);
        }

        [Fact]
        public async Task DraftingBehindARiderLowersTheAirResistanceTheTrainerSets()
        {
            TrainingManager trainings = await SignInWithTrainerAsync(300);
            var route = await container.GetInstance<RouteManager>().GetFreshRouteDetailAsync(11);
            var training = trainings.CreateRouteTraining(route, SportProfile.Cycling, BikeType.Road, false, Guid.NewGuid());
            RouteRider rider = training.MainRider;
            // A single factory ghost, placed 3 m ahead at the rider's 300 W, gives the rider
            // someone to draft behind.
            GhostRider ahead = GhostRidersFactory.CreateRiders(rider.Ftp, rider.Weight, training.Route, 0, 1).Single();
            ahead.RouteDistance = 3;
            ahead.Power = 300;
            training.AddGhostRider(ahead);
            // Lanes supplies the lane objects the drafting controller reads, and Place refreshes
            // them every frame.
            var lanes = new GameObject().AddComponent<Lanes>();
            var drafting = rider.DraftingController;
            // As the training screen does each frame once the riders stand on the AR lanes.
            Action update = () =>
            {
                training.Update();
                lanes.Place(training.AllRiders);
                drafting.Update(training.Route.GetSlope(rider.RouteDistance), rider.Speed, lanes);
            };
            training.Start();

            Ride(update, () => training.Time >= 5);
            // After 5 s the gap must hold between 1.5 and 3.5 m, with a factor above 0.2 and a
            // positive power saving.
            Assert.InRange(drafting.Distance, 1.5, 3.5);
            Assert.True(drafting.Factor > 0.2 && drafting.PowerSaving > 0);
            var slope = training.Route.GetSlope(rider.RouteDistance);
            // Drafting takes up to 35 % off the air resistance.
            // A frame retries a command that the trainer has not taken yet.
            WaitUntil(() => { update(); return AntStandIn.Trainer.WindResistanceCoefficient < rider.PhysicalModel.GetCw(slope) - 0.05; }, "the drafted air resistance");

            // Once the ghost is removed, drafting must turn off, and the trainer's coefficient
            // must return to within 0.01 of the full GetCw value.
            training.RemoveGhostRider(ahead.Id);
            Ride(update, () => training.Time >= 8);
            Assert.False(drafting.IsDraftingActive);
            WaitUntil(() => { update(); return Math.Abs(AntStandIn.Trainer.WindResistanceCoefficient - rider.PhysicalModel.GetCw(slope)) < 0.01; }, "the full air resistance");
        }

        [Fact]
        public async Task AMagnetGroupRideEasesTheRiderAndTheTrainerByTheTimeGapToTheVirtualLeader()
        {
            TrainingManager trainings = await SignInWithTrainerAsync(150);
            var events = container.GetInstance<EventManager>();
            // Server time is synchronized first because the ride's start is set from
            // ServerTimeUtc.
            await events.SynchronizeServerTimeAsync();
            GroupRideData groupRide = await events.GetGroupRideDetailFromApi(102, CancellationToken.None);
            var route = await container.GetInstance<RouteManager>().GetFreshRouteDetailAsync(groupRide.RouteId);
            var training = trainings.CreateGroupRiderTraining(route, groupRide, BikeType.Road, Guid.NewGuid());
            training.AddVirtualRider(new VirtualGroupRider(new VirtualGroupRiderSettings(groupRide, training.Route)));
            // Setting the start to the current server time right before Start makes the leader's
            // replay begin together with the training.
            groupRide.StartTimeUtc = events.ServerTimeUtc;
            Assert.True(training.Start());

            Ride(training.Update, () => training.Time >= 60);
            GroupRideReality reality = training.RideReality;
            // The leader's recording, Tomas's fastest ride of Hill Climb, was at 525.8 m after 60 s and at 534.4 m after 61 s.
            Assert.InRange(training.LeaderRouteDistance(), 525.8, (525.8 + 534.4) / 2);
            // At 150 W the rider falls behind the leader, and the gap must land between 3 and 19
            // s, inside the eased part of the spline.
            Assert.InRange(reality.TimeGap, 3, 19);
            // The ride's spline: full force up to 2 s behind, a tenth at 20 s.
            Assert.Equal(1 - 0.9 * (reality.TimeGap - 2) / 18, reality.ForceReductionCoefficient, 6);
            var slope = training.Route.GetSlope(training.MainRider.RouteDistance);
            var crr = training.MainRider.PhysicalModel.RollingResistanceCoefficient;
            // The trainer gets (slope + crr) × coefficient − crr as a percent grade; for example,
            // slope 0.04, crr 0.004 and coefficient 0.5 give 0.018, which is 1.8 %.
            WaitUntil(() => { training.Update(); return Math.Abs(AntStandIn.Trainer.Grade / 100 - ((slope + crr) * reality.ForceReductionCoefficient - crr)) < 0.002; }, "the eased slope");
        }

        [Fact]
        public async Task ATimeTrialRanksTheRiderAtEachSplitAndGivesTheResultAtTheFinish()
        {
            TrainingManager trainings = await SignInWithTrainerAsync(300);
            var route = await container.GetInstance<RouteManager>().GetFreshRouteDetailAsync(11);
            var results = await RouteManager.GetSplitResults(11, CancellationToken.None);
            var training = trainings.CreateRouteTraining(route, SportProfile.Cycling, BikeType.Road, true, Guid.NewGuid());
            // The checker gets the route's splits, the server's earlier results and 0, and calls
            // SplitPassed with the index of each split as the rider passes it.
            var splits = new SplitsChecker(RouteUtils.InitSplitsFromRoute(route), results.ToList(), 0);
            var ranks = new List<int>();
            splits.SplitPassed = i =>
            {
                // At each split the rider's time is ranked against the earlier results there, and
                // the split time is stored in the training.
                ranks.Add(SplitsHelper.GetSplitRank(training.Time, splits.GetSplitResults(i), false));
                training.SetSplitResult(splits.GetSplit(i).Distance, training.Time);
            };
            training.MainRider.FinishLineCrossed += _ => training.Finish();
            training.Start();

            Ride(() => { training.Update(); splits.Update(training.MainRider.RouteDistance); }, () => training.IsFinished);
            // The records of Tomas and Anna pass the split before the rider, only Tomas's the finish.
            Assert.Equal(new[] { 3, 2 }, ranks);
            ActivityData activity = training.CreateActivity();
            Assert.True(activity.Race);
            // The activity is marked as a race and holds both split distances; a total time over
            // 300 s shows the whole route was ridden.
            Assert.Equal(new[] { 2000d, 4000 }, activity.Splits.Select(s => s.Distance).OrderBy(d => d));
            Assert.True(activity.TotalTime > 300);
        }

        [Fact]
        public async Task AWarmUpAndACoolDownHoldOnePercentAndCountPowerAndTime()
        {
            TrainingManager trainings = await SignInWithTrainerAsync(200);
            var warmUp = trainings.CreateWarmUpTraining(SportProfile.Cycling, BikeType.Road, "Warm Up - Hill Climb", Guid.NewGuid());
            warmUp.Start();
            Ride(warmUp.Update, () => warmUp.Time >= 40);
            // A warm-up holds the trainer in simulation mode at a 1 % grade.
            WaitUntil(() => AntStandIn.Trainer.Mode == TrainerMode.Simulation && Math.Abs(AntStandIn.Trainer.Grade - 1) < 0.01, "1 %");
            // 40 s of riding leaves 40 power samples, all at the trainer's 200 W.
            Assert.Equal(40, warmUp.MainRider.PowerBuffer.Count);
            Assert.Equal(200, warmUp.MainRider.PowerBuffer.Samples.Average());
            Assert.True(warmUp.MainRider.Distance > 200);
            warmUp.Finish();
            Assert.Equal(ActivityPhase.Warmup, warmUp.CreateActivity().ActivityType);

            var coolDown = trainings.CreateCoolDownTraining(SportProfile.Cycling, BikeType.Road, "Cool Down - Hill Climb", Guid.NewGuid());
            coolDown.Start();
            Ride(coolDown.Update, () => coolDown.Time >= 5);
            coolDown.Finish();
            Assert.Equal(ActivityPhase.Cooldown, coolDown.CreateActivity().ActivityType);
            // The older activity record gives the phase as the ActivityPhase enum, the newer one
            // as the string coolDown.
            Assert.Equal("coolDown", coolDown.CreateActivityNew().ActivityPhase);
        }

        [Fact]
        public async Task AMinuteAtThreeHundredWattsGivesAnFtpEstimateFromTheTablesWithinTheirLimits()
        {
            TrainingManager trainings = await SignInWithTrainerAsync(300);
            var ride = trainings.CreateWarmUpTraining(SportProfile.Cycling, BikeType.Road, null, Guid.NewGuid());
            ride.Start();

            Ride(ride.Update, () => ride.Time >= 59);
            // At 59 s there is no full minute of data yet, so the estimate is still 0.
            Assert.Equal(0, ride.MainRider.EstimatedFtp);
            Ride(ride.Update, () => ride.Time >= 61);
            // Anna's 1-minute peak of 300 W lies between 296 W (189) and 323 W (198), less 12 %.
            Assert.Equal((189 + 9 * 4 / 27.0) * 0.88, ride.MainRider.EstimatedFtp, 6);
            // Estimates stay within 50 and 500 W; a time span without a table and a gender without tables give none.
            var man = FtpEstimator.CreateDefaultEstimator(UserGender.Male);
            Assert.Equal(500, man.EstimateFtp(ValuesBufferStatsTimeSpan.TimeSpan20Minutes, 900));
            Assert.Equal(50, man.EstimateFtp(ValuesBufferStatsTimeSpan.TimeSpan1Minute, 10));
            Assert.True(double.IsNaN(man.EstimateFtp(ValuesBufferStatsTimeSpan.TimeSpan5Seconds, 300)));
            Assert.Null(FtpEstimator.CreateDefaultEstimator((UserGender)2));
        }

        /// <summary>
        /// The training screen's ghost riders controller: the riders join and leave the training.
        /// </summary>
        private sealed class GhostRiders : BaseGhostRidersController
        {
            public GhostRiders(RouteTraining training) : base(training, true)
            {
            }

            /// <summary>
            /// The base controller works only through these overrides, and each cast expects the
            /// training passed to the constructor to be a RouteTraining.
            /// </summary>
            protected override BaseRouteRider MainRider => ((RouteTraining)training).MainRider;

            protected override void AddGhostRider(GhostRider rider) => ((RouteTraining)training).AddGhostRider(rider);

            protected override void RemoveGhostRider(int riderId) => ((RouteTraining)training).RemoveGhostRider(riderId);
        }

        /// <summary>
        /// What the training screen's AR controller keeps for drafting: each rider's lane object,
        /// all on one lane.
        /// </summary>
        private sealed class Lanes : ARLaneObjectsController
        {
            private readonly Dictionary<int, ARLaneObject> objects = new Dictionary<int, ARLaneObject>();

            /// <summary>
            /// riderObjects is rebuilt on every call from the current riders, while one lane object
            /// per rider id is reused, so removed riders drop out and no objects pile up.
            /// </summary>
            public void Place(IEnumerable<IRouteRider> riders)
            {
                riderObjects.Clear();
                foreach (var rider in riders)
                {
                    if (!objects.TryGetValue(rider.Id, out var lane))
                    {
                        objects[rider.Id] = lane = new GameObject().AddComponent<ARLaneObject>();
                    }

                    // Each lane object takes the rider's lap distance and current speed.
                    lane.Distance = (float)rider.LapDistance;
                    lane.Speed = (float)rider.GetCurrentValue(SydenorAttribute.Speed);
                    riderObjects[rider.Id] = lane;
                }
            }
        }
    }
}
