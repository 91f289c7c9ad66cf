/*
 * Keeps a debounced activity flag from live samples, power by default. CheckActivity is meant to
 * be called repeatedly. Each call stamps the time of the last good or bad sample. The flag flips
 * only when the current stamp is more than changeInterval past the last stamp of the opposite
 * kind. Each real change of IsActive invokes ActivityChangedAction once.
 */
using System;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Training.Sample;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Training.Riders.Checkers
{
    public class PedalingChecker
    {
        private static readonly TimeSpan DefaultChangeInterval = TimeSpan.FromSeconds(5);
        
        protected readonly DeviceSetManager deviceSetManager;
        private readonly TimeSpan changeInterval;
        
        private bool isActive;

        public Action<bool> ActivityChangedAction { get; set; }

        public bool IsActive
        {
            get => isActive;
            set
            {
                if (value == isActive) return;
                
                isActive = value;
                ActivityChangedAction?.Invoke(isActive);
            }
        }

        /// <summary>
        /// Starting at MinValue lets the first good sample set the state to active at once.
        /// Starting lastActive at construction time means bad samples switch it off only after
        /// changeInterval has passed from construction.
        /// </summary>
        private TimeSpan lastNoActive = TimeSpan.MinValue;
        protected TimeSpan lastActive = Clock.Now;

        public PedalingChecker(DeviceSetManager deviceSetManager, TimeSpan changeInterval = default)
        {
            // deviceSetManager must be assigned before GetDefaultChangeInterval runs, because
            // overrides read it.
            this.deviceSetManager = deviceSetManager ?? Caliburn.Micro.IoC.Get<DeviceSetManager>();
            this.changeInterval = changeInterval == default ? GetDefaultChangeInterval() : changeInterval;
        }

        public void CheckActivity()
        {
            var sample = GetCheckedSampleValue();

            // A null, zero, negative or invalid sample counts as inactive unless an override of
            // CheckStillActive vetoes it.
            if (sample == null || sample.Value <= 0 || !TrainingSampleValidator.IsValid(sample))
            {
                if (CheckStillActive())
                    return;
                
                lastNoActive = Clock.Now;
                // Example with a 5 s interval: last good sample at 10 s, bad samples at 12 s and
                // 16 s. Only the sample at 16 s passes 15 s and clears the flag.
                if (lastNoActive > lastActive + changeInterval)
                    IsActive = false;
            }
            else
            {
                lastActive = Clock.Now;
                if (lastActive > lastNoActive + changeInterval)
                    IsActive = true;
            }
        }

        protected virtual TimeSpan GetDefaultChangeInterval() => DefaultChangeInterval;
        
        protected virtual TrainingSample GetCheckedSampleValue()
        {
            return deviceSetManager.DeviceSet.CurrentValue(SydenorAttribute.Power);
        }

        protected virtual bool CheckStillActive() => false;
    }
}
