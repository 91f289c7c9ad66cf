/*
 * Runs device screens end to end with AntStandIn's trainer, heart rate strap and stick moved in
 * and out of range. The constructor shortens the autoscan to one second, and Dispose puts the
 * saved time back and resets AntStandIn so the changes don't reach other tests. Tests log in with
 * every device source cleared, then drive the scan before a ride, the onboarding scan and the
 * paired devices screen.
 */
using System;
using System.Diagnostics;
using ANT_Managed_Library;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Autoscan;
using Sydenor.Backend.DeviceSet;
using Sydenor.Tests.Start;
using Sydenor.UI.Device;
using Xunit;

namespace Sydenor.Tests.UI.Device
{
    [Collection(ServerCollection.Name)]
    public class DeviceScreensTests : PlayerTest, IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the scan time as it
        /// was before the constructor shortens it.
        /// </summary>
        private readonly TimeSpan scanTime = AutoscanController.ScanTime;
        public DeviceScreensTests(ServerFixture server)
            : base(server)
        {
            AutoscanController.ScanTime = TimeSpan.FromSeconds(1);
        }

        [Fact]
        public void AutoscanBeforeARideStartsItWithPowerAndResistanceElseOpensThePairedDevices()
        {
            LogInWithoutDevices("anna.novak@example.com", "Anna-rides-1");
            // With nothing in range, the scan before a ride finds nothing and opens the device
            // list.
            AntStandIn.Trainer.InRange = false;
            AntStandIn.HeartRateStrap.InRange = false;
            StartRide();
            WaitForScreen("Searching for devices");
            WaitForScreen("Cycling devices");
            player.Execute("click CloseButton");
            AntStandIn.Trainer.InRange = true;
            AntStandIn.HeartRateStrap.InRange = true;

            // With the trainer and strap back, the scan starts the ride, which goes on to the
            // expired trial message.
            StartRide();

            WaitForScreen("Your trial has expired");
            player.Execute("click closeButton");
        }

        [Fact]
        public void OnboardingConnectsTheTrainerAndGoesOnToTheRideTutorialOrShowsTheError()
        {
            AntStandIn.Trainer.InRange = false;
            // With no trainer, the onboarding scan ends in its error; each call makes a new user,
            // so the second run starts from the beginning.
            StartOnboardingScan();
            WaitForScreen("We could not connect your devices automatically.");
            AntStandIn.Trainer.InRange = true;

            StartOnboardingScan();
            // The connected label ends with the trainer's number 12345.
            Assert.Matches("deviceLabel \"Connected: .+ 12345\"", WaitForScreen("Your devices are connected."));
            player.Execute("click ConnectedContinueButton");
            WaitForScreen("Pedal to move forward on the route.");
        }

        [Fact]
        public void PairedDevicesShowEachSourceAndTheScanPairsTheChosenDeviceWithItsHardwareInfo()
        {
            LogInWithoutDevices("tomas.berg@example.com", "Tomas-rides-2");
            AntStandIn.HeartRateStrap.InRange = false;
            // The strap is out of range so that only the trainer's power reading shows.
            AntStandIn.Trainer.Power = 150;
            player.Execute("click CurrentValuesViewCycling");
            Assert.Contains("label \"Connected\"", WaitForScreen("valueLabel \"150\""));

            AntStandIn.HeartRateStrap.InRange = true;
            AntStandIn.HeartRate = 140;
            player.Execute("click Add sensor");
            // The strap found by the scan is listed without a disconnect button, as it is not
            // paired yet.
            Assert.DoesNotContain("DisconnectButton", WaitForScreen(" 54321\""));
            player.Execute("click ScannedDevice0");
            // The chosen device's battery, maker and name show after it is picked.
            WaitForScreen("batteryValueLabel \"90%\"");
            WaitForScreen("manufactureValueLabel \"Wahoo Fitness\"");
            WaitForScreen("nameLabel \"Wahoo Fitness TICKR 54321\"");
            player.Execute("click continueButton");
            WaitForScreen("valueLabel \"140\"");

            // ChangeButton shows the trainer's own hardware details.
            player.Execute("click ChangeButton");
            WaitForScreen("manufactureValueLabel \"Elite\"");
            WaitForScreen("modelValueLabel \"Direto\"");
            WaitForScreen("serialValueLabel \"1000001\"");

            // Removing the stick shows its prompt; once it is back, frames run for up to 30
            // seconds until the ANT adapter reports On, so that clearing the devices and later
            // tests find it running.
            AntStandIn.StickPresent = false;
            WaitForScreen("Insert ANT+ USB stick");
            AntStandIn.StickPresent = true;
            var clock = Stopwatch.StartNew();
            while (Service<DeviceSetManager>().DeviceAdapter.GetState(ConnectionInterface.ANT) != DeviceAdapterState.On && clock.Elapsed < TimeSpan.FromSeconds(30))
            {
                player.Frame();
            }
            ClearDevices();
        }

        /// <summary>
        /// new hides the base Dispose, but the class lists IDisposable again, so xUnit calls this
        /// method, which then calls the base.
        /// </summary>
        public new void Dispose()
        {
            AutoscanController.ScanTime = scanTime;
            AntStandIn.Reset();
            base.Dispose();
        }

        private void StartOnboardingScan()
        {
            // A fresh address each time makes the server create a new user.
            string email = Guid.NewGuid().ToString("N") + "@example.com";
            var user = server.Host.Data.CreateUser(email, "New-rider-1");
            // The flags mark the account as set up, active and validated, so login goes straight
            // to the questions, and the 30 day subscription is added after the lock.
            lock (server.Host.Data.Sync)
            {
                user["accountSet"] = true;
                user["active"] = true;
                user["emailValidated"] = true;
                user["username"] = "rider" + user["id"];
                user["firstName"] = "Rider";
            }
            server.Host.Data.SetSubscription((int)user["id"], "STANDARD", TimeSpan.FromDays(30));

            ForgetRememberedUser();
            Restart();
            WaitForScreen("LoginButton");
            player.Execute("type NameInput " + email);
            player.Execute("type PasswordInput New-rider-1");
            player.Execute("click LoginButton");
            // Waits for each numbered question and then a second before skipping it.
            for (int question = 1; question <= 3; question++)
            {
                WaitForScreen("QUESTION " + question + "/3");
                player.Wait(1f);
                player.Execute("click skipButton");
            }

            WaitForScreen("StartScanButton");
            player.Execute("click StartScanButton");
        }

        private void StartRide()
        {
            player.Execute("click StartButton");
            WaitForScreen("Select ride mode");
            player.Execute("click trainingView");
        }

        private void LogInWithoutDevices(string email, string password)
        {
            ForgetRememberedUser();
            LogIn(email, password);
            ClearDevices();
        }

        private static void ClearDevices()
        {
            var devices = Service<DeviceSetManager>();
            foreach (DeviceSourceType type in Enum.GetValues(typeof(DeviceSourceType)))
            {
                // Null as the source unpairs every source type, and ReleaseRemovedDevices then
                // releases the removed devices.
                devices.SetSource(type, null);
            }

            devices.ReleaseRemovedDevices();
        }
    }
}
