/*
 * Extends PedalingChecker so the activity check depends on the sport. Running watches the speed
 * sample with a 2 s debounce. Cycling watches power with a 5 s debounce. While cycling, the
 * rider's own speed above StopSpeedThreshold keeps the state active with no power, for example
 * when coasting. IsLongInactive turns true once two hours pass with no valid sample.
 */
using System;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.User.Settings;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Training.Riders.Checkers
{
    public class MovingChecker : PedalingChecker
    {
        private static readonly TimeSpan DefaultChangeIntervalCycling = TimeSpan.FromSeconds(5);
        private static readonly TimeSpan DefaultChangeIntervalRunning = TimeSpan.FromSeconds(2);
        private static readonly TimeSpan DefaultLongInactivityInterval = TimeSpan.FromHours(2);

        private const double StopSpeedThreshold = 0.8333333333333333;
        
        private readonly RealRider mainRider;

        public MovingChecker(RealRider realRider, DeviceSetManager deviceSetManager = null, TimeSpan changeInterval = default) : base(deviceSetManager, changeInterval)
        {
           mainRider = realRider ?? throw new ArgumentNullException("realRider");
        }

        /// <summary>
        /// lastActive is the base class's time of the last positive valid sample, or the
        /// construction time if none has arrived.
        /// </summary>
        public bool IsLongInactive => Clock.Now > lastActive + DefaultLongInactivityInterval;

        /// <summary>
        /// This runs from the base constructor, after deviceSetManager is assigned but before
        /// mainRider is set, so it may only use deviceSetManager.
        /// </summary>
        protected override TimeSpan GetDefaultChangeInterval() => deviceSetManager.ActiveSportProfile == SportProfile.Running ? DefaultChangeIntervalRunning : DefaultChangeIntervalCycling;

        protected override TrainingSample GetCheckedSampleValue()
        {
            return deviceSetManager.ActiveSportProfile == SportProfile.Running ? deviceSetManager.DeviceSet.CurrentValue(SydenorAttribute.Speed) : deviceSetManager.DeviceSet.CurrentValue(SydenorAttribute.Power);
        }

        /// <summary>
        /// Returning true makes the base class ignore the missing sample, so the inactive timer
        /// does not advance. For running this always returns false.
        /// </summary>
        protected override bool CheckStillActive() => deviceSetManager.ActiveSportProfile == SportProfile.Cycling && mainRider.GetCurrentValue(SydenorAttribute.Speed) > StopSpeedThreshold;
    }
}
