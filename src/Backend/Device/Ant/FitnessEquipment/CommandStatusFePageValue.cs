/*
 * Reads the command status page that answers a control command. The constructor records which page
 * the command was and its status. Only on Pass does it decode the echoed settings, into exactly
 * one of TargetPower, WindParams or TargetTrack, chosen by that page; every other outcome leaves
 * all three null. ToDeviceCommandResponseCode turns the status into the generic command result.
 */
using System;
using System.Linq;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    public class CommandStatusFePageValue : BaseFePageValue
    {
        public CommandStatusFePageValue(byte[] data) : base(data)
        {
            CheckPage(FePage.CommandStatusResponse0X47);
            LastCommandId = (FePage) data.ToUInt8(1);
            CommandStatus = (CommandStatus) data.ToUInt8(3);
            if (CommandStatus == CommandStatus.Pass)
            {
                ReadStatus(LastCommandId);
            }
        }

        public PowerParams TargetPower { get; private set; }
        public TrackParams TargetTrack { get; private set; }
        public WindParams WindParams { get; private set; }

        public FePage LastCommandId { get; }
        public CommandStatus CommandStatus { get; }

        /// <summary>
        /// Pending and Uninitialized count as failures, and a status value outside the enum throws
        /// instead of being mapped.
        /// </summary>
        public override CommandResponseCode ToDeviceCommandResponseCode()
        {
            switch (CommandStatus)
            {
                case CommandStatus.Pass:
                    return CommandResponseCode.Success;

                case CommandStatus.NotSupported:
                    return CommandResponseCode.NotSupported;

                case CommandStatus.Fail:
                case CommandStatus.Rejected:
                case CommandStatus.Pending:
                case CommandStatus.Uninitialized:
                    return CommandResponseCode.OperationFailed;

                default:
                    throw new ArgumentOutOfRangeException(nameof(CommandStatus),
                        $"Unknown command response: {CommandStatus}");
            }
        }

        private void ReadStatus(FePage pages)
        {
            switch (pages)
            {
                case FePage.TargetPowerControlPage0X31:
                    // Skip(1) drops the first byte of RawData, so the parameter types receive only
                    // the bytes after the page number; a LastCommandId other than these three
                    // pages sets nothing.
                    TargetPower = new PowerParams(RawData.Skip(1).ToArray());
                    break;

                case FePage.WindResistanceControlPage0X32:
                    WindParams = new WindParams(RawData.Skip(1).ToArray());
                    break;

                case FePage.TrackResistanceControlPage0X33:
                    TargetTrack = new TrackParams(RawData.Skip(1).ToArray());
                    break;
            }
        }
    }
}
