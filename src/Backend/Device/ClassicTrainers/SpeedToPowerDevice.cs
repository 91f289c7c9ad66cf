/*
 * Wraps another device so that a speed sensor on a classic trainer also serves as a power source.
 * Each speed sample from the wrapped device is passed on and then followed by a power sample from
 * the trainer curve. Power samples the wrapped device sends are dropped, so the derived power is
 * the only one that listeners, CurrentValues and CurrentValue see.
 */
using System.Collections.Generic;
using System.Linq;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.Device.Trainers;
using Sydenor.Backend.Training.Sample;

namespace Sydenor.Backend.Device.ClassicTrainers
{
    /// <summary>
    /// A speed sensor on a classic trainer as power source: each speed sample (m/s) is passed on
    /// together with the power the trainer's curve gives for it.
    /// </summary>
    public class SpeedToPowerDevice : WrapperDevice
    {
        private TrainingSample power;

        public SpeedToPowerDevice(BaseDevice device) : base(device)
        {
            // Trainer is get-only, so every instance keeps the generic curve.
            Trainer = TrainerManager.Generic;
        }

        public TrainerData Trainer { get; }

        public override SourceDeviceType Type => SourceDeviceType.ClassicTrainer;

        public override IEnumerable<SydenorAttribute> SupportedAttributes => Device.SupportedAttributes.Append(SydenorAttribute.Power).Distinct();

        public override IEnumerable<TrainingSample> CurrentValues =>
            Device.CurrentValues.Where(v => v.Type != SydenorAttribute.Power).Concat(power == null ? new TrainingSample[0] : new[] { power });

        public override TrainingSample CurrentValue(SydenorAttribute attribute) =>
            attribute == SydenorAttribute.Power ? power : Device.CurrentValue(attribute);

        protected override void DeviceSampleChanged(object sender, TrainingSample sample)
        {
            if (sample.Type == SydenorAttribute.Power)
            {
                return;
            }

            sampleChanged.Call(this, sample);
            if (sample.Type == SydenorAttribute.Speed)
            {
                // The sample is in m/s and is multiplied by 3.6 before the curve lookup, so 10 m/s
                // is looked up as 36.
                power = new TrainingSample(SydenorAttribute.Power, Trainer.PowerAtSpeed(sample.Value * 3.6), Clock.Now);
                sampleChanged.Call(this, power);
            }
        }
    }
}
