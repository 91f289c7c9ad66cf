/*
 * Turns decoded bike power pages into recorded cadence, speed, power and pedal balance values.
 * ProcessPageValue dispatches each page to a handler. Each handler feeds the page's counters into
 * a stateful computation and records a value only when that computation reports fresh data and the
 * source wins the priority checks. The last wheel and crank torque pages are kept so that
 * lower-priority cadence sources can tell whether a better source has a value. Crank torque
 * frequency pages go to a CtfDevice created on first use, which reports back through a callback,
 * and identification pages mark the constructor's page requests as done.
 */
using PeldaRia.Logging;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using Sydenor.Backend.Device.Ant.Common;
using Sydenor.Backend.Device.Ant.Extensions;
using Sydenor.Backend.Device.Ant.BikePower.Ctf;
using Sydenor.Backend.Device.Ant.HeartRate;
using Sydenor.Backend.Device.Ant.HwInterface;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Device.Ant.BikePower
{
    public class BikePowerDevice : AntDevice
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        /// <summary>
        /// Created on the first CTF page and released with this device.
        /// </summary>
        private CtfDevice ctfDevice;
        private static bool Debug => log.IsDebugEnabled && (AppConfig.DebugDeviceAdapter || AppConfig.DebugAntAdapter);
        private static bool Info => log.IsInfoEnabled;

        /// <summary>
        /// These computations keep state across pages: each Process call returns whether it
        /// produced a fresh value, and their Power and Cadence properties are read by the priority
        /// checks below.
        /// </summary>
        private readonly CrankTorqueComputation crankTorque = new CrankTorqueComputation();
        private readonly WheelTorqueComputation wheelTorque;
        private readonly AccumulatedPowerComputation accPower = new AccumulatedPowerComputation();

        /// <summary>
        /// Latest torque pages, read by IsCadencePriorityAndValid so that a page's own cadence byte
        /// outranks lower sources.
        /// </summary>
        private WheelTorqueMainDataPageValue wheelTorqueMainDataPageValue;
        private CrankTorqueMainDataPageValue crankTorqueMainDataPageValue;

        /// <summary>
        /// Latest auto-zero state, written by both the auto-zero support page and the general
        /// calibration response.
        /// </summary>
        private bool supportsAutoZero;
        private bool autoZeroOn;
        private bool manufacturerRead;
        private bool productRead;

        public BikePowerDevice(DeviceInfo info, IDeviceEnvironment settings, IAntHwInterface hwInterface, IEventAggregator messenger = null) : base(info, settings, hwInterface, messenger)
        {
            wheelTorque = new WheelTorqueComputation(settings);

            // Requests the manufacturer page: the first lambda reports completion once that page
            // has been processed, and the second only writes a debug log.
            AddPageRequestCommand(new RequestPageCommandWrapper(this, CommandFactory.RequestAntPage(RequestPageDataFactory.RequestPage(BikePowerPage.ManufacturerIdentification0X50)),
                () => manufacturerRead, () =>
                {
                    if (Debug) log.Debug($"Unable to request page {BikePowerPage.ManufacturerIdentification0X50} on {ChannelId}");
                }, 6));

            AddPageRequestCommand(new RequestPageCommandWrapper(this, CommandFactory.RequestAntPage(RequestPageDataFactory.RequestPage(BikePowerPage.ProductInformation0X51)),
                () => productRead, () =>
                {
                    if (Debug) log.Debug($"Unable to request page {BikePowerPage.ProductInformation0X51} on {ChannelId}");
                }, 6));
        }

        protected internal override void Release()
        {
            // Base resources are released first, then the CTF helper if one was ever created.
            base.Release();
            ctfDevice?.Release();
        }

        protected override void ProcessPageValue(BasePageValue pageValue)
        {
            switch (pageValue)
            {
                case PowerOnlyMainDataPageValue powerOnly:
                    ProcessPowerOnlyMainPage(powerOnly);
                    break;
                case AutoZeroSupportMainDataPageValue autoZeroSupport:
                    ProcessAutoZeroSupportPage(autoZeroSupport);
                    break;
                case GeneralCalibrationResponseMainDataPageValue calibrationResponse:
                    ProcessCalibrationResponse(calibrationResponse);
                    break;
                case ManufacturerIdentificationPageValue _:
                    // Setting the flag satisfies the completion check given to the manufacturer
                    // page request in the constructor.
                    manufacturerRead = true;
                    base.ProcessPageValue(pageValue); //make sure to call the original implementation
                    break;

                case ProductInformationPageValue _:
                    productRead = true;
                    base.ProcessPageValue(pageValue);
                    break;

                case WheelTorqueMainDataPageValue torqueMainPage:
                    ProcessWheelTorqueMainPage(torqueMainPage);
                    break;

                case CrankTorqueMainDataPageValue crankMainPage:
                    ProcessCrankTorqueMainPage(crankMainPage);
                    break;

                // CTF
                case CtfMainDataPageValue _:
                // CTF data and CTF calibration pages both go to one helper, which keeps its own
                // state and reports results through CtfComputationChanged.
                case CtfCalibrationResponseMainDataPageValue _:
                    if (ctfDevice == null)
                    {
                        ctfDevice = new CtfDevice(CtfComputationChanged);
                    }
                    ctfDevice.ProcessPageValue(pageValue);
                    break;

                default:
                    // Any other page value goes to the base implementation.
                    base.ProcessPageValue(pageValue);
                    break;
            }
        }

        private void ProcessPowerOnlyMainPage(PowerOnlyMainDataPageValue powerOnlyPage)
        {
            // Process runs on every page, even when its result is not recorded, so the
            // accumulated-power state stays current.
            var isPowerNew = accPower.Process(powerOnlyPage.AccumulatedPower);
            // Cadence from this page ranks lowest; see IsCadencePriorityAndValid.
            if (IsCadencePriorityAndValid(powerOnlyPage))
            {
                RecordValue(SydenorAttribute.Cadence, powerOnlyPage.Cadence.Value);
            }

            // Accumulated power is recorded only when neither wheel nor crank torque has a power
            // value.
            if (isPowerNew && IsPowerPriorityAndValid(accPower))
            {
                RecordValue(SydenorAttribute.Power, accPower.Power.Value);
            }

            // Accumulated power is not always present before instant power - so we better allow to record power even when 
            // we do not receive accumulated power
            if (IsPowerPriorityAndValid(powerOnlyPage))
            {
                // The priority check requires accumulated power to have no value, so instant power
                // is only a fallback and is never recorded alongside accumulated power.
                RecordValue(SydenorAttribute.Power, powerOnlyPage.InstantPower);
            }

            if (powerOnlyPage.PedalBalance.HasValue)
            {
                var pedalBalance = powerOnlyPage.PedalBalance.Value;
                // A right-pedal source is recorded as is and any other source is inverted, so a
                // contribution of 40 with an Unknown source records 60.
                RecordValue(SydenorAttribute.PowerBalance, pedalBalance.Source == PedalBalanceSource.RightPedal
                    ? pedalBalance.PowerContribution
                    : 100 - pedalBalance.PowerContribution);
            }
        }

        private void ProcessWheelTorqueMainPage(WheelTorqueMainDataPageValue wheelTorquePage)
        {
            // Stored for later power-only pages, whose cadence is suppressed while this page
            // carries one.
            wheelTorqueMainDataPageValue = wheelTorquePage;
            var wheelTorqueFresh = wheelTorque.Process(wheelTorquePage.WheelTorque);
            if (IsCadencePriorityAndValid(wheelTorquePage))
            {
                RecordValue(SydenorAttribute.Cadence, wheelTorquePage.Cadence.Value);
            }

            // Speed comes only from wheel torque, so it has no priority check.
            if (wheelTorqueFresh && wheelTorque.Speed.HasValue)
            {
                RecordValue(SydenorAttribute.Speed, wheelTorque.Speed.Value);
            }
            if (wheelTorqueFresh && IsPowerPriorityAndValid(wheelTorque))
            {
                RecordValue(SydenorAttribute.Power, wheelTorque.Power.Value);
            }
        }

        private void ProcessCrankTorqueMainPage(CrankTorqueMainDataPageValue crankTorquePage)
        {
            // Stored so that wheel torque and power-only pages leave cadence to this page while it
            // carries one.
            crankTorqueMainDataPageValue = crankTorquePage;
            var crankTorqueFresh = crankTorque.Process(crankTorquePage.CrankTorque);
            // Cadence computed from the crank torque counters outranks the page's own cadence
            // byte. When both exist in one call, only the computed value is recorded, because the
            // page check requires the computation to have none.
            if (crankTorqueFresh && IsCadencePriorityAndValid(crankTorque))
            {
                RecordValue(SydenorAttribute.Cadence, crankTorque.Cadence.Value);
            }
            if (IsCadencePriorityAndValid(crankTorquePage))
            {
                RecordValue(SydenorAttribute.Cadence, crankTorquePage.Cadence.Value);
            }
            if (crankTorqueFresh && IsPowerPriorityAndValid(crankTorque))
            {
                RecordValue(SydenorAttribute.Power, crankTorque.Power.Value);
            }
        }

        private void ProcessAutoZeroSupportPage(AutoZeroSupportMainDataPageValue autoZeroSupportPage)
        {
            supportsAutoZero = autoZeroSupportPage.AutoZeroAvailable;
            autoZeroOn = autoZeroSupportPage.AutoZeroOn;
        }

        /// <summary>
        /// Calibration responses carry the same auto-zero flags, so they update the same state.
        /// </summary>
        private void ProcessCalibrationResponse(GeneralCalibrationResponseMainDataPageValue calibrationResponsePage)
        {
            supportsAutoZero = calibrationResponsePage.AutoZeroAvailable;
            autoZeroOn = calibrationResponsePage.AutoZeroOn;
        }

        /// <summary>
        /// Values from the CTF helper are recorded directly, without the priority checks used for
        /// the other sources.
        /// </summary>
        private void CtfComputationChanged(object sender, CrankTorqueFrequencyComputation computation)
        {
            if (computation.Cadence.HasValue)
            {
                RecordValue(SydenorAttribute.Cadence, computation.Cadence.Value);
            }

            if (computation.Power.HasValue)
            {
                RecordValue(SydenorAttribute.Power, computation.Power.Value);
            }
        }

        /// <summary>
        /// Ranks power sources in this order: wheel torque, crank torque, accumulated power, then
        /// the power-only page's instant power. A source is valid only if every higher one
        /// currently has no power value, so while wheel torque power exists the others are not
        /// recorded.
        /// </summary>
        private bool IsPowerPriorityAndValid(object pageValue)
        {
            switch (pageValue)
            {
                case WheelTorqueComputation wTorque:
                    return wTorque.Power.HasValue;

                case CrankTorqueComputation cTorque:
                    return !wheelTorque.Power.HasValue && cTorque.Power.HasValue;

                // The pattern variable shadows the accPower field here, while the next case reads
                // the field through this.
                case AccumulatedPowerComputation accPower:
                    return !wheelTorque.Power.HasValue && !crankTorque.Power.HasValue && accPower.Power.HasValue;

                case PowerOnlyMainDataPageValue pom:
                    return !wheelTorque.Power.HasValue && !crankTorque.Power.HasValue && !this.accPower.Power.HasValue;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Ranks cadence sources in this order: the crank torque computation, then the cadence byte
        /// of the crank torque page, the wheel torque page and the power-only page. Lower sources
        /// check the stored latest pages, so one earlier page with a cadence keeps suppressing them
        /// until a later page of that type has none.
        /// </summary>
        private bool IsCadencePriorityAndValid(object pageValue)
        {
            switch (pageValue)
            {
                case CrankTorqueComputation cTorque:
                    return cTorque.Cadence.HasValue;

                case CrankTorqueMainDataPageValue cTorque:
                    return !crankTorque.Cadence.HasValue && cTorque.Cadence.HasValue;

                case WheelTorqueMainDataPageValue wTorque:
                    return !crankTorque.Cadence.HasValue && crankTorqueMainDataPageValue?.Cadence == null && wTorque.Cadence.HasValue;

                case PowerOnlyMainDataPageValue pom:
                    return !crankTorque.Cadence.HasValue && crankTorqueMainDataPageValue?.Cadence == null && wheelTorqueMainDataPageValue?.Cadence == null && pom.Cadence.HasValue;

                default:
                    return false;
            }
        }
    }
}
