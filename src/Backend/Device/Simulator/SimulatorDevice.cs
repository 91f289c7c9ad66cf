/*
 * A simulated smart trainer. A thread-pool timer posts Tick to the UI thread every 250 ms; Tick
 * advances the shared SimulatedRide, and Record stores power, cadence, speed and heart rate under
 * a lock and raises sampleChanged for each. PowerSeed and commands change the same ride between
 * ticks. Release disposes the timer and clears the field that Tick checks, so late ticks are
 * dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Caliburn.Micro;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Training.Sample;

namespace Sydenor.Backend.Device.Simulator
{
    /// <summary>
    /// A simulated smart trainer with heart rate: four times a second it records power around
    /// PowerSeed, cadence, speed and heart rate, on the UI thread. It takes target power and
    /// simulation commands; a target power replaces the seed until a simulation command.
    /// </summary>
    public class SimulatorDevice : BaseDevice
    {
        private static readonly TimeSpan SamplePeriod = TimeSpan.FromMilliseconds(250);

        private readonly Dictionary<SydenorAttribute, TrainingSample> values = new Dictionary<SydenorAttribute, TrainingSample>();
        private readonly SimulatedRide ride;
        private Timer timer;

        public SimulatorDevice(DeviceInfo info, IDeviceEnvironment settings, IEventAggregator messenger = null)
            : base(info, settings, messenger)
        {
            ride = new SimulatedRide(settings);
            DeviceHwData.Model = "Simulator";
            // The serial shown for the simulator is its descriptor's address.
            DeviceHwData.Serial = info.Address;
            ConnectionStatus = DeviceConnectionStatus.Connected;
            timer = new Timer(_ => Execute.BeginOnUIThread(Tick), null, SamplePeriod, SamplePeriod);
        }

        /// <summary>
        /// Reads and writes the ride directly, so a new seed takes effect at the next tick.
        /// </summary>
        public int PowerSeed
        {
            get => ride.PowerSeed;
            set => ride.PowerSeed = value;
        }

        public override CommandType SupportedCommands => CommandType.SetTargetPower | CommandType.SetSimParameters;

        public override IEnumerable<TrainingSample> CurrentValues
        {
            get
            {
                lock (values)
                {
                    return values.Values.ToList();
                }
            }
        }

        public override TrainingSample CurrentValue(SydenorAttribute attribute)
        {
            lock (values)
            {
                return values.TryGetValue(attribute, out var sample) ? sample : null;
            }
        }

        public override bool SendCommand(Command command)
        {
            if (!SupportsCommands(command.Type) || ConnectionStatus != DeviceConnectionStatus.Connected)
            {
                return false;
            }

            if (command.GetTypedParam(out int power))
            {
                ride.TargetPower = power;
                // The success action receives the accepted power as a short.
                command.InvokeSuccessAction((short)power);
                return true;
            }

            if (command.GetTypedParam(out SimModeParameters parameters))
            {
                // Clearing the target power hands control back to slope and wind resistance.
                ride.TargetPower = null;
                ride.Slope = parameters.Slope;
                ride.WindResistanceCoefficient = parameters.WindResistanceCoefficient;
                command.InvokeSuccessAction(parameters);
                return true;
            }

            // Other parameter types get a NotSupported response before the command is refused.
            command.InvokeAction(CommandResponseCode.NotSupported);
            return false;
        }

        protected internal override void Release()
        {
            timer?.Dispose();
            timer = null;
            base.Release();
        }

        private void Tick()
        {
            // A tick posted before Release may still run after it; the null timer drops it.
            if (timer == null)
            {
                return;
            }

            // Advances the ride by the period, 0.25 s, so simulated time follows the timer's
            // ticks.
            ride.Advance(SamplePeriod.TotalSeconds);
            Record(SydenorAttribute.Power, ride.Power);
            Record(SydenorAttribute.Cadence, ride.Cadence);
            Record(SydenorAttribute.Speed, ride.Speed);
            Record(SydenorAttribute.HeartRate, ride.HeartRate);
        }

        private void Record(SydenorAttribute attribute, double value)
        {
            var sample = new TrainingSample(attribute, value, Clock.Now);
            lock (values)
            {
                // Only the latest sample per attribute is kept.
                values[attribute] = sample;
            }

            // Raised outside the lock so handlers never run while it is held.
            sampleChanged.Call(this, sample);
        }
    }
}
