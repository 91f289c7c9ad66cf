/*
 * Records a simulated ride. Four times a second a thread-pool timer posts Tick to the UI thread,
 * which advances the shared SimulatedRide and stores speed, cadence, heart rate and, for cycling
 * only, power under a lock before raising sampleChanged. Commands adjust the same ride's target
 * power, slope and wind resistance, and Release stops the timer. The timer field doubles as the
 * running flag: once it is null, ticks and power seeds are refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Caliburn.Micro;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Simulator;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Device.LorvaVo
{
    /// <summary>
    /// The partner's bike or treadmill. It is told the distance ridden, so its own display
    /// follows the training. This build has no partner software, so the device is the partner's
    /// simulated one: four times a second it records a ride around its power seed.
    /// </summary>
    public class LorvaVoDevice : BaseDevice
    {
        private static readonly TimeSpan SamplePeriod = TimeSpan.FromMilliseconds(250);

        private readonly Dictionary<SydenorAttribute, TrainingSample> values = new Dictionary<SydenorAttribute, TrainingSample>();
        private readonly SimulatedRide ride;
        private Timer timer;

        public LorvaVoDevice(DeviceInfo info, IDeviceEnvironment settings, SportProfile sportProfile, IEventAggregator messenger = null)
            : base(info, settings, messenger)
        {
            SportProfile = sportProfile;
            ride = new SimulatedRide(settings);
            DeviceHwData.Model = info.Name;
            ConnectionStatus = DeviceConnectionStatus.Connected;
            // First fires after one period, then every period; Tick is marshalled onto the UI
            // thread rather than run on the timer thread.
            timer = new Timer(_ => Execute.BeginOnUIThread(Tick), null, SamplePeriod, SamplePeriod);
        }

        /// <summary>
        /// Cycling for the partner's bike, running for its treadmill.
        /// </summary>
        public SportProfile SportProfile { get; }

        /// <summary>
        /// Metres of the training, as last told.
        /// </summary>
        public double DistanceToDevice { get; private set; }

        public override CommandType SupportedCommands => CommandType.SetTargetPower | CommandType.SetSimParameters;

        public override IEnumerable<TrainingSample> CurrentValues
        {
            get
            {
                lock (values)
                {
                    // Returns a copy taken under the lock, so callers enumerate a snapshot while
                    // Record keeps writing.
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

        public void SetDistanceToDevice(double distance)
        {
            DistanceToDevice = distance;
        }

        /// <summary>
        /// True when the device is simulated and so takes a power seed.
        /// </summary>
        public bool TrySetSimulatorPowerSeed(int powerSeed)
        {
            // After Release the timer is null, so the seed is refused and false returned.
            if (timer == null)
            {
                return false;
            }

            ride.PowerSeed = powerSeed;
            return true;
        }

        public override bool SendCommand(Command command)
        {
            if (!SupportsCommands(command.Type) || ConnectionStatus != DeviceConnectionStatus.Connected)
            {
                return false;
            }

            // An int parameter is a target power, which the ride follows until a simulation
            // command clears it.
            if (command.GetTypedParam(out int power))
            {
                ride.TargetPower = power;
                command.InvokeSuccessAction((short)power);
                return true;
            }

            if (command.GetTypedParam(out SimModeParameters parameters))
            {
                // Clearing the target power lets slope and wind resistance drive the ride again.
                ride.TargetPower = null;
                ride.Slope = parameters.Slope;
                ride.WindResistanceCoefficient = parameters.WindResistanceCoefficient;
                command.InvokeSuccessAction(parameters);
                return true;
            }

            // A command with neither parameter type is refused without invoking any response
            // action.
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
            // A tick posted before Release can still reach the UI thread after it, so it is
            // dropped here.
            if (timer == null)
            {
                return;
            }

            ride.Advance(SamplePeriod.TotalSeconds);
            Record(SydenorAttribute.Speed, ride.Speed);
            Record(SydenorAttribute.Cadence, ride.Cadence);
            Record(SydenorAttribute.HeartRate, ride.HeartRate);
            // The treadmill records no power, matching its descriptor, which lists no power
            // attribute.
            if (SportProfile == SportProfile.Cycling)
            {
                Record(SydenorAttribute.Power, ride.Power);
            }
        }

        private void Record(SydenorAttribute attribute, double value)
        {
            var sample = new TrainingSample(attribute, value, Clock.Now);
            lock (values)
            {
                values[attribute] = sample;
            }

            // Raised after the lock is left, so handlers run without holding it.
            sampleChanged.Call(this, sample);
        }
    }
}
