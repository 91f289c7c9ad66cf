/*
 * Drives an ANT fitness-equipment device: it decodes incoming FE pages into recorded speed,
 * cadence, power and heart-rate values, and turns SetTargetPower and SetSimParameters commands
 * into control packets. At construction it queues a capabilities page request. The capabilities
 * reply, or the fallback when no reply comes, sets supportedCommands, rebuilds DeviceInfo and
 * unlocks the connected state. Speed and power from the wheel-torque computation take precedence
 * over the same values from the general, legacy and trainer pages. Each control write finishes in
 * a callback that stores what the device accepted and then re-enters SendCommand or SendSimParams,
 * so one command may produce several writes in sequence.
 */
using System;
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.Device.Ant.Common;
using Sydenor.Backend.Device.Ant.HwInterface;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Messages;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils.IO;
using Caliburn.Micro;
using Sydenor.UI.Device;
using IEventAggregator = Caliburn.Micro.IEventAggregator;

namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    public class FecDevice : AntDevice
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();
        /// <summary>
        /// Checked before log lines that build hex strings, so that formatting work is skipped
        /// unless the logger has debug enabled and one of the two AppConfig adapter debug switches
        /// is on.
        /// </summary>
        private static bool Debug => log.IsDebugEnabled && (AppConfig.DebugDeviceAdapter || AppConfig.DebugAntAdapter);

        public FecDevice(DeviceInfo info, IDeviceEnvironment settings, IAntHwInterface hwInterface, IEventAggregator messenger = null) : base(info, settings,
            hwInterface, messenger)
        {
            // Built from the device settings; once it yields a speed or power value, the page
            // handlers below stop recording that value from other pages.
            wheelTorque = new WheelTorqueComputation(settings);

            // Queued in the constructor so the capabilities page is asked for before any control
            // command; CheckConnectedState stays false until the page arrives or the fallback
            // gives up.
            var requestPageData = RequestPageDataFactory.RequestPage(FePage.FeCapabilitiesPage0X36);
            // The request counts as done once capabilitiesRead is true. If that has not happened
            // after RequiredCommandRetriesCount sends, the fallback lambda runs.
            AddPageRequestCommand(new RequestPageCommandWrapper(this, CommandFactory.RequestAntPage(requestPageData), () => capabilitiesRead, () =>
            {
                log.Warn($"Unable to request page {FePage.FeCapabilitiesPage0X36} on {ChannelId},");
                Publish(new DeviceInWrongStateMessage(DeviceInfo, WrongStateType.UnableToGetCapabilitiesCorrect));

                // Workaround for devices that do not support specified page to be requested
                supportedCommands |= CommandType.SetTargetPower | CommandType.SetSimParameters;
                // Setting the flag stops further requests and lets CheckConnectedState pass,
                // although no capabilities page was ever received.
                capabilitiesRead = true;
            }, RequiredCommandRetriesCount));
        }


        /// <summary>
        /// Minimum time that NeedSendUserConfigurationParams waits after a user-configuration send
        /// before it compares and sends again.
        /// </summary>
        private readonly TimeSpan commandResendMinGap = TimeSpan.FromSeconds(2);

        /// <summary>
        /// Set by a capabilities page or by the request fallback, and never cleared here.
        /// </summary>
        private bool capabilitiesRead;
        /// <summary>
        /// Last user configuration whose write reported success; null until then, so the first
        /// comparison always differs.
        /// </summary>
        private UserConfigurationParams userConfigurationOnDevice;
        /// <summary>
        /// Last target power the device accepted; cleared after any successful slope or wind write,
        /// so the next power target is compared against null.
        /// </summary>
        private PowerParams targetPowerOnDevice;
        /// <summary>
        /// Slope and wind last accepted, kept as a pair in which each half is replaced separately
        /// by its own successful write.
        /// </summary>
        private ComposedParams<TrackParams, WindParams> targetSimParamsOnDevice;
        /// <summary>
        /// Fed every trainer page so its accumulated state stays current even while wheel-torque
        /// power is the value that gets recorded.
        /// </summary>
        private readonly AccumulatedPowerComputation accPower = new AccumulatedPowerComputation();

        /// <summary>
        /// Set when a send starts, whether or not the write later succeeds.
        /// </summary>
        private TimeSpan? lastUserConfigurationParamsSend;
        private readonly WheelTorqueComputation wheelTorque;

        /// <summary>
        /// Commands that fail CheckDeviceCanSendCommand return false without any write. Power and
        /// simulation commands are handled here, and every other type goes to the base class.
        /// </summary>
        public override bool SendCommand(Command command)
        {
            if (!CheckDeviceCanSendCommand(command))
            {
                return false;
            }

            switch (command.Type)
            {
                case CommandType.SetTargetPower:
                {
                    // PowerParams clamps the requested watts to 0–4000 before SendTargetPower
                    // compares it with the device value.
                    return ProcessBasicCommand(command, (int power) => new PowerParams(power), SendTargetPower);
                }
                case CommandType.SetSimParameters:
                {
                    // When the user configuration from Settings has changed, it is written first.
                    // Its write callback calls SendCommand again, so the slope and wind are sent
                    // on that second pass.
                    if (NeedSendUserConfigurationParams())
                    {
                        return ProcessBasicCommand(command, CreateUserConfigurationParams, SendUserConfigurationParams);
                    }

                    // Slope comes from the command and rolling resistance from Settings; the wind
                    // half is also built from both.
                    return ProcessBasicCommand(command,
                        (SimModeParameters simParams) => new ComposedParams<TrackParams, WindParams>(new TrackParams(simParams, Settings),
                            new WindParams(simParams, Settings)), SendSimParams);
                }
                default:
                {
                    return base.SendCommand(command);
                }
            }
        }

        protected override void ProcessPageValue(BasePageValue pageValue)
        {
            switch (pageValue)
            {
                case GeneralFeDataPageValue generalFePageValue:
                    ProcessGeneralFeDataPage(generalFePageValue);
                    break;
                // Settings and command-status pages are accepted and dropped so they do not fall
                // through to the base handler.
                case GeneralSettingsFePageValue _:
                    break;
                case LegacyStationaryBikeFePageValue legacyStationaryBikeFePageValue:
                    ProcessLegacyStationaryBikeDataPage(legacyStationaryBikeFePageValue);
                    break;
                case BikeTrainerFePageValue bikeTrainerFePageValue:
                    ProcessBikeTrainerDataPage(bikeTrainerFePageValue);
                    break;
                case TrainerTorqueFePageValue trainerTorqueFePageValue:
                    ProcessTrainerTorquePage(trainerTorqueFePageValue);
                    break;
                case FeCapabilitiesPageValue feCapabilitiesPageValue:
                    ProcessFeCapabilitiesDataPage(feCapabilitiesPageValue);
                    break;
                case CommandStatusFePageValue _:
                    break;
                default:
                    base.ProcessPageValue(pageValue);
                    break;
            }
        }

        private void ProcessGeneralFeDataPage(GeneralFeDataPageValue generalFePageValue)
        {
            // Speed from the general page is recorded only while the wheel-torque computation has
            // no speed of its own.
            if (!wheelTorque.Speed.HasValue)
            {
                if (generalFePageValue.Speed.HasValue)
                {
                    RecordValue(SydenorAttribute.Speed, generalFePageValue.Speed.Value);
                }
            }

            if (generalFePageValue.HeartRate.HasValue)
            {
                RecordValue(SydenorAttribute.HeartRate, generalFePageValue.HeartRate.Value);
            }
        }

        private void ProcessLegacyStationaryBikeDataPage(LegacyStationaryBikeFePageValue legacyStationaryBikeFePageValue)
        {
            if (legacyStationaryBikeFePageValue.Cadence.HasValue)
            {
                RecordValue(SydenorAttribute.Cadence, legacyStationaryBikeFePageValue.Cadence.Value);
            }

            // Power from the legacy page is used only while wheel-torque power is absent.
            if (!wheelTorque.Power.HasValue)
            {
                if (legacyStationaryBikeFePageValue.InstantPower.HasValue)
                {
                    RecordValue(SydenorAttribute.Power, legacyStationaryBikeFePageValue.InstantPower.Value);
                }
            }
        }

        private void ProcessBikeTrainerDataPage(BikeTrainerFePageValue bikeTrainerFePageValue)
        {
            if (bikeTrainerFePageValue.Cadence.HasValue)
            {
                RecordValue(SydenorAttribute.Cadence, bikeTrainerFePageValue.Cadence.Value);
            }

            // Process runs before the check so the accumulator keeps its previous reading. Power
            // is recorded only when it reports an update and torque power is absent.
            bool powerUpdated = accPower.Process(bikeTrainerFePageValue.AccumulatedPower);
            if (!wheelTorque.Power.HasValue && powerUpdated)
            {
                if (accPower.Power.HasValue)
                {
                    RecordValue(SydenorAttribute.Power, accPower.Power.Value);
                }
            }
        }

        private void ProcessTrainerTorquePage(TrainerTorqueFePageValue trainerTorqueFePageValue)
        {
            // When Process returns false, nothing from this page is recorded.
            if (!wheelTorque.Process(trainerTorqueFePageValue.WheelTorque))
            {
                return;
            }

            if (wheelTorque.Speed.HasValue)
            {
                RecordValue(SydenorAttribute.Speed, wheelTorque.Speed.Value);
            }

            if (wheelTorque.Power.HasValue)
            {
                RecordValue(SydenorAttribute.Power, wheelTorque.Power.Value);
            }
        }

        private void ProcessFeCapabilitiesDataPage(FeCapabilitiesPageValue feCapabilitiesPageValue)
        {
            // Set before the flags are applied, so the device counts as connected as soon as any
            // capabilities page is decoded.
            capabilitiesRead = true;

            // Each flag both adds and removes its command, so a later capabilities page can revoke
            // support that the fallback granted.
            if (feCapabilitiesPageValue.Capabilities.HasFlag(FeCapabilitiesFlags.TargetPowerSupport))
            {
                supportedCommands |= CommandType.SetTargetPower;
            }
            else
            {
                supportedCommands &= ~CommandType.SetTargetPower;
            }

            if (feCapabilitiesPageValue.Capabilities.HasFlag(FeCapabilitiesFlags.SimulationModeSupport))
            {
                supportedCommands |= CommandType.SetSimParameters;
            }
            else
            {
                supportedCommands &= ~CommandType.SetSimParameters;
            }

            if (Debug)
            {
                log.Debug($"Capabilities: {feCapabilitiesPageValue.Capabilities}, " +
                          $"0x{feCapabilitiesPageValue.RawData.ToHexString()}, supported commands: {supportedCommands}");
            }

            // DeviceInfo is rebuilt from a copy of its current name, manufacturer, attributes and
            // source types, with CyclingControllable added or removed to match simulation support.
            var infoBuilder = new DeviceInfo.DeviceInfoBuilder(DeviceInfo.Interface, ChannelId)
                .Name(DeviceInfo.Name)
                .Manufacturer(DeviceInfo.Manufacturer)
                .AddAttributes(DeviceInfo.SupportedAttributes)
                .AddSourceTypes(DeviceInfo.SupportedSourceTypes);
            if (supportedCommands.HasFlag(CommandType.SetSimParameters))
            {
                infoBuilder.AddSourceTypes(DeviceSourceType.CyclingControllable);
            }
            else
            {
                infoBuilder.RemoveSourceTypes(DeviceSourceType.CyclingControllable);
            }

            DeviceInfo = infoBuilder.Build();
        }

        protected override bool CheckConnectedState()
        {
            // The device is reported connected only after the capabilities request has settled.
            return base.CheckConnectedState() && capabilitiesRead;
        }

        private bool NeedSendUserConfigurationParams()
        {
            if (lastUserConfigurationParamsSend.HasValue)
            {
                // Within 2 s of the last send this returns false, which also keeps the re-entry
                // from the write callback from sending the configuration twice in a row.
                if (Clock.Now - lastUserConfigurationParamsSend.Value < commandResendMinGap)
                {
                    return false;
                }
            }

            // Compares a fresh configuration built from Settings with the last one the device
            // accepted; null on the device side always counts as different.
            return !CreateUserConfigurationParams().Equals(userConfigurationOnDevice);
        }

        private UserConfigurationParams CreateUserConfigurationParams()
        {
            return new UserConfigurationParams(Settings);
        }

        private bool SendUserConfigurationParams(Command command, UserConfigurationParams userConfigurationParams)
        {
            var data = FeFactory.SetUserConfigurationPacket(userConfigurationParams);
            if (Debug)
            {
                log.Debug($"Sending user configuration: {userConfigurationParams.ToLogString()} [{data.ToHexString()}]");
            }

            // Timestamped before the write so that the SendCommand re-entry in the callback skips
            // the configuration if it runs within the 2 s gap.
            lastUserConfigurationParamsSend = Clock.Now;
            // The callback stores the configuration only on success but re-sends the original
            // command in both cases, so the slope and wind still go out after a failed
            // configuration write.
            return WriteData(data, (hw, info, success) =>
            {
                if (success)
                {
                    userConfigurationOnDevice = userConfigurationParams;
                }

                SendCommand(command);
            });
        }

        private bool SendTargetPower(Command command, PowerParams powerParams)
        {
            // When the device already holds this power, no packet is written and the command
            // succeeds at once with the current value.
            if (NeedsSendResistance(targetPowerOnDevice, powerParams))
            {
                if (Debug)
                {
                    log.Debug($"Power write: {powerParams.Power}, 0x{powerParams.ByteData.ToHexString()}");
                }

                // On failure the command gets OperationFailed and targetPowerOnDevice is left
                // unchanged, so repeating the same target writes it again.
                return WriteControlResistance(FeFactory.SetPowerPacket(powerParams), (source, config, success) =>
                {
                    if (!success)
                    {
                        command.InvokeAction(CommandResponseCode.OperationFailed);
                        return;
                    }

                    targetPowerOnDevice = powerParams;
                    command.InvokeSuccessAction(targetPowerOnDevice?.Power);
                });
            }

            RemoveAndInvokeCommandSuccess(command, targetPowerOnDevice?.Power);
            return true;
        }

        private bool SendSimParams(Command command, ComposedParams<TrackParams, WindParams> simModeParams)
        {
            TrackParams slopeParams = simModeParams.Param1;
            WindParams windParams = simModeParams.Param2;
            // Slope is written first. Its callback records the new slope, keeps the old wind and
            // calls this method again, which then moves on to the wind check.
            if (NeedsSendResistance(targetSimParamsOnDevice?.Param1, slopeParams))
            {
                var data = FeFactory.SetSlopePacket(slopeParams);
                if (Debug)
                {
                    log.Debug($"Sending slope params: {data.ToHexString()}");
                }

                return WriteControlResistance(data, (hw, info, success) =>
                {
                    if (!success)
                    {
                        command.InvokeAction(CommandResponseCode.OperationFailed);
                        return;
                    }

                    // Clearing the power target makes a later SetTargetPower with the previous
                    // wattage write again after simulation mode has taken over.
                    targetPowerOnDevice = null;
                    targetSimParamsOnDevice = new ComposedParams<TrackParams, WindParams>(slopeParams, targetSimParamsOnDevice?.Param2);
                    SendSimParams(command, simModeParams);
                });
            }

            // Reached once the slope matches; after a successful wind write the recursive call
            // finds both halves matching and completes the command.
            if (NeedsSendResistance(targetSimParamsOnDevice.Param2, windParams))
            {
                var data = FeFactory.SetWindPacket(windParams);
                if (Debug)
                {
                    log.Debug($"Sending simulation params: {data.ToHexString()}");
                }

                return WriteControlResistance(data, (hw, info, success) =>
                {
                    if (!success)
                    {
                        command.InvokeAction(CommandResponseCode.OperationFailed);
                        return;
                    }

                    targetPowerOnDevice = null;
                    targetSimParamsOnDevice = new ComposedParams<TrackParams, WindParams>(targetSimParamsOnDevice?.Param1, windParams);
                    SendSimParams(command, simModeParams);
                });
            }

            // The success value is rebuilt from the stored slope and wind coefficient, that is,
            // from what the device holds rather than from the request.
            RemoveAndInvokeCommandSuccess(command,
                new SimModeParameters(targetSimParamsOnDevice.Param1.Slope, targetSimParamsOnDevice.Param2.Cw));
            return true;
        }
    }
}
