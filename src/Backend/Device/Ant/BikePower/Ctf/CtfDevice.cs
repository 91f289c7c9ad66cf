/*
 * Processes pages from a CTF power sensor. Data pages go through CrankTorqueFrequencyComputation,
 * and SampleChanged is raised whenever it reports a new sample. Calibration responses go into a
 * five-value rolling average of offsets. The computation's Offset is replaced only when the buffer
 * is full, its variance is small and, if an offset already exists, the average is near it. Any
 * page whose first raw byte is not 1 ends calibration mode and clears the buffer.
 */
using System;
using System.Linq;
using AiUnity.NLog.Core;
using Sydenor.Backend.Device.Ant.Common;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;
using PeldaRia.Maths;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.BikePower.Ctf
{
    public class CtfDevice
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();
        private readonly CrankTorqueFrequencyComputation pageProcessor = new CrankTorqueFrequencyComputation();
        /// <summary>
        /// Debug logging needs both debug level enabled and one of the two AppConfig device flags.
        /// </summary>
        private static bool Debug => log.IsDebugEnabled && (AppConfig.DebugDeviceAdapter || AppConfig.DebugAntAdapter);

        /// <summary>
        /// Handlers are kept through a WeakEvent; Release removes all of them.
        /// </summary>
        private WeakEvent<EventHandler<CrankTorqueFrequencyComputation>> sampleChanged;

        public event EventHandler<CrankTorqueFrequencyComputation> SampleChanged
        {
            add => sampleChanged += value;
            remove => sampleChanged -= value;
        }

        private const int OffsetBufferSize = 5;
        // allowed variance of offsets in buffer.
        private const int MaxAllowedOffsetVariance = 16;
        // max allowed diff to average offset.
        private const int MaxAllowedAvgOffsetDiff = 200;
        private readonly RollingMovingAverage ma = new RollingMovingAverage(OffsetBufferSize);

        private bool offsetCalibrationInProgress;

        /// <summary>
        /// The setter clears the offset buffer only on a change from true to false. Setting the
        /// same value again does nothing.
        /// </summary>
        private bool OffsetCalibrationInProgress
        {
            get => offsetCalibrationInProgress;
            set
            {
                if (value == offsetCalibrationInProgress) 
                    return;
                
                if (!value)
                {
                    ma.Clear();
                }

                offsetCalibrationInProgress = value;
            }
        }

        public CtfDevice(EventHandler<CrankTorqueFrequencyComputation> sampleChanged)
        {
            SampleChanged += sampleChanged;
        }

        public void Release()
        {
            sampleChanged.RemoveAllHandlers();
        }

        public void ProcessPageValue(BasePageValue pageValue)
        {
            // This runs before dispatch, so a CTF data page first ends calibration mode and is
            // then processed.
            if (OffsetCalibrationInProgress && pageValue.RawData[0] != 1)
            {
                OffsetCalibrationInProgress = false;
            }

            switch (pageValue)
            {
                case CtfMainDataPageValue ctfPage:
                    ProcessCrankTorqueFrequencyPage(ctfPage);
                    break;
                case CtfCalibrationResponseMainDataPageValue response:
                    ProcessCtfCalibrationResponse(response);
                    break;
                default:
                    // Only the two CTF page types are accepted; any other page throws.
                    throw new ArgumentException($"Wrong page to precess: {pageValue.RawData}", nameof(pageValue));
            }
        }

        private void ProcessCrankTorqueFrequencyPage(CtfMainDataPageValue ctfPage)
        {
            // Process returns false when no new sample is ready, and then no event is raised.
            if (!pageProcessor.Process(ctfPage.CrankTorqueFrequency))
                return;

            sampleChanged.SafeInvoke(this, pageProcessor, log);
        }

        private void ProcessCtfCalibrationResponse(CtfCalibrationResponseMainDataPageValue response)
        {
            if (Debug)
            {
                log.Debug($"{nameof(CtfCalibrationResponseMainDataPageValue)} received, offset: {response.Offset}");
            }

            OffsetCalibrationInProgress = true;

            // Until five offsets have been collected, responses are only buffered.
            ma.Push(response.Offset);
            if (ma.Buffer.Count != OffsetBufferSize)
                return;

            // If an offset is already set, an average more than 200 away is rejected and the
            // buffer is kept. For example, a current offset of 500 against an average of 750 is
            // rejected.
            if (pageProcessor.Offset.HasValue)
            {
                if (Math.Abs(pageProcessor.Offset.Value - ma.Value) > MaxAllowedAvgOffsetDiff)
                    return;
            }

            // Mean squared distance from the rolling average. For offsets 500, 502, 498, 501 and
            // 499 the average is 500 and the squares sum to 10, so 10 / 5 = 2 is within 16 and 500
            // becomes the offset.
            var variance = ma.Buffer.Sum(item => Math.Pow(ma.Value - item, 2)) / OffsetBufferSize;
            if (variance <= MaxAllowedOffsetVariance)
            {
                pageProcessor.Offset = (uint)ma.Value;
                // Clearing after acceptance means a new calibration needs five fresh responses.
                ma.Clear();
            }
        }
    }
}
