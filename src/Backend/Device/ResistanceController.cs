using System;
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Training.Physics;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// A trainer in the role of the set's resistance control: target power (ERG) or simulation
    /// (slope and wind) commands go to it. A call returns whether the command was sent; the
    /// trainer itself skips values it already holds.
    /// </summary>
    public class ResistanceController : WrapperDevice
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(ResistanceController));

        public ResistanceController(BaseDevice device) : base(device)
        {
        }

        public override SourceDeviceType Type => SourceDeviceType.ResistanceController;

        public bool SetTargetPower(double power)
        {
            return Send(CommandFactory.SetTargetPower((int)Math.Round(power)));
        }

        /// <summary>
        /// slope is a fraction (0.01 is 1 %), windResistanceCoefficient in kg/m.
        /// </summary>
        public bool SetTargetSlope(double slope, double windResistanceCoefficient)
        {
            return Send(CommandFactory.SetSimParameters(new SimModeParameters(slope, windResistanceCoefficient)));
        }

        /// <summary>
        /// Simulation for a rider: the wind resistance is the rider's Cw at that slope with the
        /// drafting factor. forceReduction (1 for none) scales the rider's air drag and, with
        /// reduceSlope, also the slope and rolling resistance, so e.g. 0.8 makes riding 20 %
        /// easier.
        /// </summary>
        public bool SetTargetSlope(RiderPhysics physics, double slope, double draftingFactor = 0, double forceReduction = 1,
            bool reduceSlope = false)
        {
            var cw = physics.GetCw(slope, draftingFactor) * forceReduction;
            if (reduceSlope && forceReduction != 1)
            {
                var crr = physics.RollingResistanceCoefficient;
                slope = (slope + crr) * forceReduction - crr;
            }

            return SetTargetSlope(slope, cw);
        }

        private bool Send(Command command)
        {
            if (Released || !Device.SupportsCommands(command.Type))
            {
                log.Once(Device.Address, command.Type)?.Warn($"{Device} does not take {command.Type}");
                return false;
            }

            return Device.SendCommand(command);
        }
    }
}
