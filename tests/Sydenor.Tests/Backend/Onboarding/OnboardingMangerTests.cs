/*
 * Signs up a fresh account and drives the onboarding manager through the segmentation form and
 * both tutorials. Each result is checked in the local user settings and in the user record stored
 * on the server host. The form takes one answer per question, rejects a second answer to an
 * answered question, and sends a skipped question as "None". Tutorial flags reach the server in
 * the background, so the stored record is polled with Until rather than read right after each
 * call.
 */
using System;
using System.Diagnostics;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Login;
using Sydenor.Backend.Onboarding;
using Sydenor.Backend.Onboarding.Model;
using Sydenor.Backend.User;
using Xunit;

namespace Sydenor.Tests.Backend.Onboarding
{
    [Collection(ServerCollection.Name)]
    public class OnboardingMangerTests
    {
        private readonly ServerFixture server;

        public OnboardingMangerTests(ServerFixture server)
        {
            this.server = server;
            server.UseServerIni();
        }

        [Fact]
        public async Task TheSegmentationAnswersAndTheFinishedTutorialsReachTheServer()
        {
            SimpleContainer container = TestBackend.Start();
            // The "N" format gives 32 hex digits without dashes, so the address is unique for
            // every run and sign-up never meets an existing account.
            string email = "rider-" + Guid.NewGuid().ToString("N") + "@example.com";
            int id = (await container.GetInstance<ILoginManager>().SignUpAsync(email, "Secret-8", false)).Data.Id;
            var onboarding = container.GetInstance<IOnboardingManger>();
            var users = container.GetInstance<IUserManager>();

            BasicSegmentationAnswersFormV1 form = onboarding.CreateSegmentationFormV1();
            var sport = new FormQuestion("Sport", SegmentationQuestionType.Sport, new[] { new FormAnswer(SportAnswerType.CyclingAndRunning, null, "Both") });
            form.SetAnswer(sport, sport.Answers[0]);
            form.SkipQuestion(SegmentationQuestionType.TimeSpentPerWeek);
            // Sport already holds an answer, so giving it another one must throw.
            Assert.Throws<ArgumentOutOfRangeException>(() => form.SetAnswer(sport, new FormAnswer(SportAnswerType.Cycling, null, "Cycling")));
            await onboarding.SendSegmentationAnswers(form);
            // Traced: sport holds the enum name of the chosen answer, the skipped question is
            // "None", and expectedValue, never answered or skipped, is null.
            Assert.Equal("{\"sport\":\"CyclingAndRunning\",\"timeSpentPerWeek\":\"None\",\"expectedValue\":null}", Stored(id, "segmentation"));
            Assert.True(users.GetSettings().SegmentationDone);
            Assert.True(users.GetUser().SegmentationDone);

            Assert.False(users.GetUser().DashboardTutorialCompleted);
            await onboarding.SaveDashboardTutorialCompleted();
            Assert.True(users.GetSettings().DashboardTutorialCompleted);
            // The ride tutorial comes with the first ride, after the dashboard's has been sent
            // and the server's answer taken.
            await Until(() => Stored(id, "tutorialCompleted") == "true" && Stored(id, "lastUpdate") == users.GetUser().LastUpdate.ToString());
            await onboarding.SaveRideTutorialCompleted();
            await Until(() => Stored(id, "rideTutorialCompleted") == "true");
            Assert.Equal("true", Stored(id, "tutorialCompleted"));
        }

        /// <summary>
        /// Polls every 20 ms for at most 10 s, then asserts the condition once more, so a condition
        /// that never holds fails here.
        /// </summary>
        private static async Task Until(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition() && clock.Elapsed < TimeSpan.FromSeconds(10))
            {
                await Task.Delay(20);
            }
            Assert.True(condition());
        }

        private string Stored(int id, string field)
        {
            // Reading under Data.Sync keeps this lookup from interleaving with other code that
            // takes the same lock on the host's data.
            lock (server.Host.Data.Sync)
            {
                // ToJsonString returns JSON text, so a boolean compares as "true" and a number as
                // its digits; a missing field gives null through the ?. operator.
                return server.Host.Data.FindUser(id)[field]?.ToJsonString();
            }
        }
    }
}
