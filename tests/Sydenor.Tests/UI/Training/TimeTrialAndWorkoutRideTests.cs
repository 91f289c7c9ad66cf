/*
 * UI tests of three kinds of ride for user 2: a time trial through warm-up, countdown, split
 * ranking, results and cool-down; a workout whose interval targets must reach the trainer; and the
 * ride tutorial. Subscribed grants the subscription, logs in, sets the trainer to 250 W and runs
 * the body. Its finally block removes the subscription and marks the tutorial completed on the
 * server's user record, which the tutorial test clears first. RideTutorialCompleted reads and
 * writes that flag under the server data's lock.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;
using ANT_Managed_Library;
using Sydenor.Tests.Start;
using UnityEngine;
using Xunit;

namespace Sydenor.Tests.UI.Training
{
    /// <summary>
    /// Tomas, subscribed, with the trainer at 250 W and his strap at 140 bpm, rides a time trial,
    /// a workout and the ride tutorial (FixedStep makes game time fast).
    /// </summary>
    [Collection(ServerCollection.Name)]
    public class TimeTrialAndWorkoutRideTests : PlayerTest
    {
        public TimeTrialAndWorkoutRideTests(ServerFixture server)
            : base(server)
        {
        }

        [Fact]
        public void ATimeTrialWarmsUpCountsDownRanksTheSplitsAndCoolsDownAfterTheResults()
        {
            Subscribed(() =>
            {
                WaitForScreen("routeNameLabel \"River Loop\"");
                Click("StartButton");
                WaitForScreen("Select ride mode");
                Click("timeTrialView");

                WaitForScreen("dialogTitleLabel \"Warm-up\"");
                // 250 and 140 echo the power and heart rate given to the trainer in Subscribed.
                WaitForScreen("label \"250\"");
                WaitForScreen("label \"140\"");
                // The lookahead accepts any training time except all zeros, proving the warm-up
                // clock runs before it is left.
                Poll(() => Regex.IsMatch(player.DescribeScreen(), "trainingTimeLabel \"(?!00:00:00)"));
                Click("MainButton");
                WaitForScreen("countDownLabel \"3\"");
                WaitForScreen("countDownLabel \"Go!\"");
                // Set only after Go, so the warm-up and countdown run at the normal step and only
                // the race itself is sped up.
                FrameRunner.FixedStep = 0.25f;

                WaitForScreen("splitNameLabel \"Bridge\"");
                // The records of Tomas and Anna are faster at the split and the finish.
                Assert.Matches("infoLabel \"3\\. 3:\\d\\d\\.\\d\"", WaitForScreen("infoLabel \"3. 3:"));
                string finish = WaitForScreen("titleLabel \"Results\"");
                Assert.Contains("userNameLabel \"tomas.berg\"", finish);
                // At the finish, third place again, with any single-digit minute.
                Assert.Matches("infoLabel \"3\\. \\d:\\d\\d\\.\\d\"", finish);
                Assert.Contains("dialogTitleLabel \"Cool-down\"", finish);
                WaitForScreen("label \"250\"");
                WaitForScreen("label \"140\"");
                Click("MainButton");
                WaitForScreen("Your metrics");
            });
        }

        [Fact]
        public void AWorkoutSendsTheTargetPowerOfEachIntervalToTheTrainer()
        {
            Subscribed(() =>
            {
                Click("Cycling");
                WaitForScreen("WorkoutButton");
                Click("WorkoutButton");
                WaitForScreen("1 RESULTS");
                Click("WorkoutCardSmall");
                WaitForScreen("selectedWorkoutCard");
                Click("selectedWorkoutCard");
                WaitForScreen("startWorkoutButton");
                Click("startWorkoutButton");

                WaitForScreen("targetLabel \"125 W\"");
                // Polling the trainer proves the target was sent to the device, not just shown.
                Poll(() => AntStandIn.Trainer.TargetPower == 125);
                // A larger step brings the next interval sooner.
                FrameRunner.FixedStep = 1f;
                WaitForScreen("targetLabel \"163 W\"");
                // Accepts any value from 162 up rather than only the 163 on the label.
                Poll(() => AntStandIn.Trainer.TargetPower >= 162);

                // Discarded after its confirmation, the ride leaves nothing to send at the next start.
                Click("endButton");
                Click("RightButton");
                WaitForScreen("WORKOUT SUMMARY");
                Click("discardButton");
                WaitForScreen("DISCARD WORKOUT?");
                Click("Discard");
                // Back on the workout's start button after the discard.
                WaitForScreen("startWorkoutButton");
            });
        }

        [Fact]
        public void TheRideTutorialShowsItsMessagesInTurnAndSkippingItSavesItCompleted()
        {
            // Cleared before login, so the user is loaded with the tutorial not completed.
            RideTutorialCompleted = false;
            Subscribed(() =>
            {
                WaitForScreen("routeNameLabel \"River Loop\"");
                // Paired first: with the ride tutorial not completed, autoscan does not start it.
                Click("CurrentValuesViewCycling");
                // The trainer must show as connected before the tutorial is started from the menu.
                WaitForScreen("typeLabel \"Smart trainer\"\ntext   label \"Connected\"");
                Click("CloseButton");
                Click("menuButton");
                WaitForScreen("Start tutorial");
                Click("tutorialButtonView");

                WaitForScreen("Pedal to move forward on the route.");
                WaitForScreen("The smart trainer changes its resistance with the slope.");
                Click("menuButton");
                WaitForScreen("Skip the tutorial?");
                Click("MainButton");
                // Skipping writes the flag to the server record; the poll reads it back through
                // the lock.
                Poll(() => RideTutorialCompleted);
                WaitForScreen("StartButton");
            });
        }

        // Tomas, subscribed, logs in with the trainer at 250 W and does what the test does.
        private void Subscribed(Action ride)
        {
            server.Host.Data.SetSubscription(2, "STANDARD", TimeSpan.FromDays(30));
            try
            {
                ForgetRememberedUser();
                LogIn("tomas.berg@example.com", "Tomas-rides-2");
                player.Execute("trainer 250 90 140");
                ride();
            }
            finally
            {
                server.Host.Data.SetSubscription(2, null, TimeSpan.Zero);
                // Set back to completed even when the test fails, so later tests do not meet the
                // tutorial.
                RideTutorialCompleted = true;
            }
        }

        private bool RideTutorialCompleted
        {
            get
            {
                // Taken so access to the user record does not interleave with other code holding
                // the same lock.
                lock (server.Host.Data.Sync)
                {
                    return (bool)server.Host.Data.FindUser(2)["rideTutorialCompleted"];
                }
            }
            set
            {
                lock (server.Host.Data.Sync)
                {
                    server.Host.Data.FindUser(2)["rideTutorialCompleted"] = value;
                }
            }
        }
    }
}
