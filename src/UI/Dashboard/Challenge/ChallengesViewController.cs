/*
 * Loads challenges from IChallengeManager, filters and sorts them, and pushes them into the
 * ChallengesViewBase on the same GameObject. Start fills the view once, including the trial
 * challenge. A ChallengesRefreshedMessage later refills only the challenge list, and a
 * TrialChallengeDataRefreshedMessage updates the trial page. Registration requests from the cards
 * show the view's waiting indicator around the API calls. Detail requests show the top dashboard
 * screen's progress indicator while a web view overlay is pushed.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using static Sydenor.Backend.Challenge.ChallengeStatus;
using Sydenor.Backend;
using Sydenor.Backend.Api;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Settings;
using Sydenor.Backend.TrialChallenge;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.User.Subscription;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using I18n = Sydenor.I18n;

namespace Sydenor.UI.Dashboard.Challenge
{
    public class ChallengesViewController : ScreenController, IHandle<ChallengesRefreshedMessage>, 
        IHandle<TrialChallengeDataRefreshedMessage>
    {
        /// <summary>
        /// Upcoming challenges are listed only if they start within this window.
        /// </summary>
        private static readonly TimeSpan UpcomingChallengeDisplayLimit = TimeSpan.FromDays(30);
        
        private IChallengeManager challengeManager;
        private IUserManager userManager;
        private ITrialChallengeManager trialChallengeManager;
        private ChallengesViewBase view;
        private SydenorComUrlProvider urlProvider;
        private DashboardScreenBase mainScreen;
        public bool HasChallenges { get; private set; }
        public bool ChallengesRefreshed { get; private set; }
        public bool HasTrial => UserSubscriptionHelper.HasTrial(userManager?.GetUser()?.Subscription);
        public int RemainingTrialDays =>
            TimeSpan.FromSeconds(UserSubscriptionHelper.GetRemainingTrialTime(userManager?.GetUser()?.Subscription)).Days;
        public SportProfile CurrentSportProfile => userManager.GetSettings().SelectedSportProfile;
        /// <summary>
        /// The trial challenge is shown only to trial users with the Cycling profile selected, and
        /// never on tvOS.
        /// </summary>
        public bool ShouldDisplayTrialChallenge => HasTrial && CurrentSportProfile == SportProfile.Cycling && !BuildConfig.IsTvOs;
        
        public bool TrialChallengesCompleted => trialChallengeManager.AllCompleted;

        protected override void Awake()
        {
            base.Awake();
            challengeManager = IoC.Get<IChallengeManager>();
            userManager = IoC.Get<IUserManager>();
            urlProvider = IoC.Get<SydenorComUrlProvider>();
            trialChallengeManager = IoC.Get<ITrialChallengeManager>();
            view = GetComponent<ChallengesViewBase>();
            // Trial detail requests carry a full URL string, so they are routed to the string
            // overload of OpenChallengeDetail.
            view.DetailTrialChallenge = OpenChallengeDetail;
        }

        protected override void Start()
        {
            base.Start();
            SetChallenges();
        }

        private void SetChallenges(bool onRefresh = false)
        {
            var challenges = challengeManager.GetChallenges().ToList();
            // Keeps Actual challenges and Upcoming challenges starting within 30 days (a start 10
            // days away is kept, 40 days away is dropped). The rest are ordered by descending
            // Status enum value, then by earliest DateTo.
            challenges = challenges.Where(c =>
                c.Status == Actual ||
                (c.Status == Upcoming && DateTime.Now.Add(UpcomingChallengeDisplayLimit) > c.DateFrom)).OrderByDescending(c => c.Status)
                .ThenBy(c => c.DateTo)
                .ToList();
            HasChallenges = challenges.Count > 0;
            // The refresh path passes only the challenges. Trial page changes arrive through
            // TrialChallengeDataRefreshedMessage instead.
            if (onRefresh)
            {
                view.UpdateView(challenges);
            }
            else
            {
                view.UpdateView(challenges, trialChallengeManager.GetTrialChallenge());    
            }
        }

        /// <summary>
        /// Shows the indicator, registers, then fetches fresh challenges. The finally block hides
        /// the indicator after success and after either caught error.
        /// </summary>
        public async void RegisterToChallenge(int challengeId)
        {
            try
            {
                view.SetWaitingIndicator(true, challengeId);
                await challengeManager.Register(challengeId);
                await challengeManager.GetFreshChallengesAsync();
                // Stops further work if the controller was destroyed during the awaits.
                if (IsDestroyed) return;
            }
            catch (ApiNetworkException exception)
            {
                // Network failures get the connection message, and other ApiException failures get
                // the retry message. In both cases the exception message is appended in
                // parentheses.
                FlashMessageFactory.CreateError($"{I18n.General.Get("internetConnectionError")} ({exception.Message})")
                   .Show();
            }
            catch (ApiException exception)
            {
                FlashMessageFactory.CreateError($"{I18n.General.Get("oopsTryAgainError")} ({exception.Message})")
                   .Show();
            }
            finally
            {
                view.SetWaitingIndicator(false, challengeId);
            }
        }

        void IHandle<ChallengesRefreshedMessage>.Handle(ChallengesRefreshedMessage message)
        {
            SetChallenges(true);
            // The flag is set only after the view has been refilled.
            ChallengesRefreshed = true;
        }

        void IHandle<TrialChallengeDataRefreshedMessage>.Handle(TrialChallengeDataRefreshedMessage message)
        {
            // A null message or null data is ignored, and the current trial page is kept.
            if (message == null || message.Data == null) return;
            view.UpdateTrialChallengeView(message.Data);
        }

        public async void OpenChallengeDetail(int challengeId)
        {
            // Does nothing when the external browser is disabled, so no progress indicator is
            // started.
            if (AppConfig.CanUseExternalBrowser == false) return;
            StartWaiting();
            try
            {
                Uri url;
                try
                {
                    // Tries the authenticated URL first. Any failure is logged and falls back to
                    // the public challenge URL, so the screen still opens.
                    url = await urlProvider.GetAuthenticatedUrl(SydenorComAuthenticatedUrl.ChallengeDetails,
                        challengeId);
                }
                catch (Exception exception)
                {
                    log.Warn(exception, "Cannot create url (challenge detail) for user");
                    url = urlProvider.GetPublicUrl(SydenorComPublicUrl.ChallengeDetails, challengeId);
                }

                // The overlay is pushed before SetUrl. Any failure here is logged, and the finally
                // block still stops the progress indicator.
                var detailScreen = UIScreen.CreateScreen<ChallengeDetailWebView>();
                detailScreen.Style = ScreenStyle.Overlay;
                ScreensController.Push(detailScreen);
                detailScreen.SetUrl(url.ToString());
            }
            catch (Exception exception)
            {
                log.Warn(exception, "Cannot open challenge detail");
            }
            finally
            {
                StopWaiting();    
            }
        }

        public void OpenChallengeDetail(string text)
        {
            if (AppConfig.CanUseExternalBrowser == false) return;
            StartWaiting();
            try
            {
                // Invalid text makes the Uri constructor throw; the catch logs it, and no screen
                // is pushed.
                var url = new Uri(text);
                var detailScreen = UIScreen.CreateScreen<ChallengeDetailWebView>();
                detailScreen.Style = ScreenStyle.Overlay;
                ScreensController.Push(detailScreen);
                detailScreen.SetUrl(url.ToString());
            }
            catch (Exception exception)
            {
                log.Warn(exception, "Cannot open challenge detail");
            }
            finally
            {
                StopWaiting();    
            }
        }

        private void StartWaiting()
        {
            // Keeps the screen that started progress, so StopWaiting stops that same screen even
            // though the detail overlay is then on top.
            mainScreen = ScreensController.Top as DashboardScreenBase;
            if (mainScreen != null) mainScreen.StartProgress();
        }

        private void StopWaiting()
        {
            if (mainScreen != null) mainScreen.StopProgress();
        }
    }
}
