using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ANT_Managed_Library;
using Sydenor.Backend;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Device;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.Training.Riders.VirtualPartner;
using Sydenor.Backend.Training.Riders.Checkers;
using Sydenor.Backend.Training.Route;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Workout;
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
            var moving = new MovingChecker(rider, devices, TimeSpan.FromSeconds(1));
            moving.ActivityChangedAction = active => training.Start();
            moving.CheckActivity();
            Assert.True(training.IsPrepared);
            AntStandIn.Trainer.Power = 300;
            WaitUntil(() => { moving.CheckActivity(); return training.IsRunning; }, "the start");
            rider.FinishLineCrossed += _ => training.Finish();

            Ride(training.Update, () => rider.Distance > 100);
            var (speed, distance, climb) = (rider.Speed, rider.Distance, rider.Climb);
            Ride(training.Update, () => rider.Distance > distance);
            Assert.Equal(62 + BikeType.Road.BikeWeight(), rider.PhysicalModel.Mass);
            Assert.Equal(rider.PhysicalModel.CalculateSpeed(speed, 300, 0.035, 0, 0.5), rider.Speed, 9);
            Assert.Equal(distance + rider.Speed * 0.5, rider.Distance, 9);
            Assert.Equal(climb + 0.035 * rider.Speed * 0.5, rider.Climb, 6);
            WaitUntil(() => AntStandIn.Trainer.Mode == TrainerMode.Simulation && Math.Abs(AntStandIn.Trainer.Grade - 3.5) < 0.01, "the slope");
            training.Pause();
            var total = training.TotalTime;
            Ride(training.Update, () => training.TotalTime >= total + 1);
            WaitUntil(() => Math.Abs(AntStandIn.Trainer.Grade - 0.5) < 0.01, "the pause slope");
            Assert.Equal(distance + rider.Speed * 0.5, rider.Distance, 9);
            training.Resume();

            Ride(training.Update, () => training.IsFinished);
            Assert.True(rider.IsAtFinish);
            Assert.Equal(3000, rider.RouteDistance);
            Assert.Equal(120, rider.Climb, 6);
            Assert.Empty(trainings.Trainings);
            Assert.Equal(12, training.CreateActivity().RouteId);
        }

        [Fact]
        public async Task AVirtualPartnerReplaysItsRecordedRideBesideTheRider()
        {
            TrainingManager trainings = await SignInWithTrainerAsync(300);
            var route = await container.GetInstance<RouteManager>().GetFreshRouteDetailAsync(11);
            VirtualPartnerData partner = (await VirtualPartnerManager.GetVirtualPartners(11, VirtualPartnerFilterHelper.Create("tomas"), 1, 0)).Single();
            var training = trainings.CreateRouteTraining(route, SportProfile.Cycling, BikeType.Road, false, Guid.NewGuid());
            var recorded = Enumerable.Range(1, 400).Select(s => s * 10.0).ToList();
            var ride = new ActivityApiData { UserWeight = 80, Timeseries = new Dictionary<SydenorAttribute, List<double>> { { SydenorAttribute.Distance, recorded } } };
            training.AddVirtualRider(new VirtualRider(new VirtualRiderSettings
            {
                Sport = SportProfile.Cycling, BikeType = BikeType.Road, Weight = 80, Route = training.Route, PartnerData = partner, ActivityData = ride
            }));
            var replay = training.VirtualRiders.Values.Single();
            training.Start();

            Ride(training.Update, () => training.Time >= 30.5);
            Assert.Equal("tomas.berg", replay.NameShort);
            Assert.Equal(305, replay.RouteDistance, 6);
            Assert.Equal(10, replay.Speed);
            Assert.NotEqual(replay.Id, training.MainRider.Id);
        }

        [Fact]
        public async Task ATimeTrialRanksTheRiderAtEachSplitAndGivesTheResultAtTheFinish()
        {
            TrainingManager trainings = await SignInWithTrainerAsync(300);
            var route = await container.GetInstance<RouteManager>().GetFreshRouteDetailAsync(11);
            var results = await RouteManager.GetSplitResults(11, CancellationToken.None);
            var training = trainings.CreateRouteTraining(route, SportProfile.Cycling, BikeType.Road, true, Guid.NewGuid());
            var splits = new SplitsChecker(RouteUtils.InitSplitsFromRoute(route), results.ToList(), 0);
            var ranks = new List<int>();
            splits.SplitPassed = i =>
            {
                ranks.Add(SplitsHelper.GetSplitRank(training.Time, splits.GetSplitResults(i), false));
                training.SetSplitResult(splits.GetSplit(i).Distance, training.Time);
            };
            training.MainRider.FinishLineCrossed += _ => training.Finish();
            training.Start();

            Ride(() => { training.Update(); splits.Update(training.MainRider.RouteDistance); }, () => training.IsFinished);
            Assert.Equal(new[] { 2, 2 }, ranks);
            ActivityData activity = training.CreateActivity();
            Assert.True(activity.Race);
            Assert.Equal(new[] { 2000d, 4000 }, activity.Splits.Select(s => s.Distance).OrderBy(d => d));
            Assert.True(activity.TotalTime > 300);
        }

        [Fact]
        public async Task AWorkoutSendsEachIntervalsTargetPowerToTheTrainerAsTimeGoesOn()
        {
            TrainingManager trainings = await SignInWithTrainerAsync(150);
            WorkoutData workout = await container.GetInstance<WorkoutManager>().GetFreshWorkoutAsync(302, CancellationToken.None);
            var route = await container.GetInstance<RouteManager>().GetFreshRouteDetailAsync(12);
            var training = trainings.CreateWorkoutTraining(workout, route, SportProfile.Cycling, BikeType.Road, Guid.NewGuid());
            training.Start();

            Ride(training.Update, () => training.Time >= 1);
            WaitUntil(() => AntStandIn.Trainer.Mode == TrainerMode.TargetPower && AntStandIn.Trainer.TargetPower == 116, "55 % of 210 W");
            Ride(training.Update, () => training.WorkoutTime >= 601, 0.9);
            Assert.Equal(2, training.CurrentInterval.Id);
            WaitUntil(() => AntStandIn.Trainer.TargetPower == 189, "90 % of 210 W");
            Assert.True(training.MainRider.ActivityDistance > 0);
        }

        [Fact]
        public async Task AWarmUpAndACoolDownHoldOnePercentAndCountPowerAndTime()
        {
            TrainingManager trainings = await SignInWithTrainerAsync(200);
            var warmUp = trainings.CreateWarmUpTraining(SportProfile.Cycling, BikeType.Road, "Warm Up - Hill Climb", Guid.NewGuid());
            warmUp.Start();
            Ride(warmUp.Update, () => warmUp.Time >= 40);
            WaitUntil(() => AntStandIn.Trainer.Mode == TrainerMode.Simulation && Math.Abs(AntStandIn.Trainer.Grade - 1) < 0.01, "1 %");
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
            Assert.Equal("coolDown", coolDown.CreateActivityNew().ActivityPhase);
        }

        [Fact]
        public async Task AMinuteAtThreeHundredWattsGivesTheRiderAnFtpEstimate()
        {
            TrainingManager trainings = await SignInWithTrainerAsync(300);
            var ride = trainings.CreateWarmUpTraining(SportProfile.Cycling, BikeType.Road, null, Guid.NewGuid());
            ride.Start();

            Ride(ride.Update, () => ride.Time >= 59);
            Assert.Equal(0, ride.MainRider.EstimatedFtp);
            Ride(ride.Update, () => ride.Time >= 61);
            // Anna's 1-minute peak of 300 W lies between 296 W (189) and 323 W (198), less 12 %.
            Assert.Equal((189 + 9 * 4 / 27.0) * 0.88, ride.MainRider.EstimatedFtp, 6);
        }
    }
}
