/*
 * Base class for training tests. The constructor resets the ANT test device.
 * SignInWithTrainerAsync starts a backend, signs in, scans for the trainer and makes it the power,
 * cadence and controllable source, then waits until the backend reports the requested power. Ride
 * drives a training frame by frame on a fixed engine clock step, while WaitUntil polls in real
 * time for values that arrive from device threads. Dispose clears trainings and releases the
 * devices under the same synchronization context the frames used.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ANT_Managed_Library;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Device;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Training;
using Sydenor.UI.Device;
using Xunit;

namespace Sydenor.Tests.Backend.Training
{
    /// <summary>
    /// A started backend, signed in as Anna, with the ANT stand-in's trainer as power, cadence and
    /// resistance source; Ride plays the training screen's frames with the engine's time advanced
    /// by a fixed step.
    /// </summary>
    public abstract class TrainingJobTest : IDisposable
    {
        /// <summary>
        /// One shared context serves every frame and the cleanup, so code that captures the current
        /// context sees the same one throughout a test.
        /// </summary>
        private static readonly SynchronizationContext FrameContext = new SynchronizationContext();

        protected SimpleContainer container;
        protected DeviceSetManager devices;

        protected TrainingJobTest(ServerFixture server)
        {
            server.UseServerIni();
            AntStandIn.Reset();
            AntStandIn.MessagePeriod = TimeSpan.FromMilliseconds(20);
        }

        protected async Task<TrainingManager> SignInWithTrainerAsync(int watts)
        {
            container = TestBackend.Start();
            await TestBackend.SignInAsync(container, "anna.novak@example.com", "Anna-rides-1");
            devices = container.GetInstance<DeviceSetManager>();
            var adapter = devices.DeviceAdapter;
            Assert.True(adapter.StartScan());
            DeviceInfo info = null;
            // The assignment inside the condition keeps the found device, so CreateDevice can use
            // it once the poll ends.
            WaitUntil(() => (info = adapter.FoundDevices.FirstOrDefault(d => d.Manufacturer == "Elite")) != null, "the trainer");
            adapter.StopScan();
            var trainer = adapter.CreateDevice(info);
            devices.SetSource(DeviceSourceType.CyclingPower, trainer);
            devices.SetSource(DeviceSourceType.CyclingCadence, trainer);
            devices.SetSource(DeviceSourceType.CyclingControllable, trainer);
            AntStandIn.Trainer.Power = watts;
            // A null Value never equals watts, so even a request for 0 W waits until a power value
            // exists.
            WaitUntil(() => devices.DeviceSet.CurrentValue(SydenorAttribute.Power)?.Value == watts, "the power");
            return container.GetInstance<TrainingManager>();
        }

        /// <summary>
        /// Frames of step seconds until done (checked before each frame), at most maxFrames.
        /// </summary>
        protected static void Ride(Action update, Func<bool> done, double step = 0.5, int maxFrames = 5000)
        {
            // Frames run with a context, as on the engine's main thread.
            SynchronizationContext.SetSynchronizationContext(FrameContext);
            // done is checked before each frame, so a condition that already holds runs no frame
            // at all.
            for (var frame = 0; !done(); frame++)
            {
                Assert.True(frame < maxFrames, "The ride did not get there");
                // The engine clock moves before update, so every update sees one full step
                // elapsed.
                UnityEngine.Time.Advance((float)step);
                update();
            }
        }

        protected static void WaitUntil(Func<bool> condition, string what, double seconds = 5)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                // Fails once the limit passes instead of waiting forever, and the 10 ms sleep
                // leaves device threads time to deliver.
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "Timed out waiting for " + what);
                Thread.Sleep(10);
            }
        }

        public void Dispose()
        {
            // Only SignInWithTrainerAsync sets container, so a test that never signed in skips
            // straight to the reset.
            if (container != null)
            {
                // The frame context is set again so that clearing trainings runs under the same
                // context the frames had.
                SynchronizationContext.SetSynchronizationContext(FrameContext);
                container.GetInstance<TrainingManager>().ClearAllTrainings();
                devices.Dispose();
                container.GetInstance<MainDeviceAdapter>().Dispose();
            }

            AntStandIn.Reset();
        }
    }
}
