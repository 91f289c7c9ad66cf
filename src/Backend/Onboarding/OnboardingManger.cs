/*
 * Coordinates onboarding state: it creates segmentation forms, submits answered forms to the
 * backend and records tutorial completion flags through the user manager. Submitting first marks
 * segmentation as done locally, then sends the answers and refreshes the user. Failures in the
 * network part are logged as warnings and not rethrown to the caller.
 */
using System;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Onboarding.ApiOperation;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using PeldaRia.Logging;

namespace Sydenor.Backend.Onboarding
{
    public class OnboardingManger : IOnboardingManger
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        private readonly HttpRequestManager httpRequestManager;
        private readonly IUserManager userManager;

        public OnboardingManger(IUserManager userManager, HttpRequestManager httpRequestManager)
        {
            this.userManager = userManager;
            this.httpRequestManager = httpRequestManager;
        }

        public BasicSegmentationAnswersFormV1 CreateSegmentationFormV1()
        {
            return new BasicSegmentationAnswersFormV1();
        }

        public async Task SendSegmentationAnswers(ISegmentationAnswersForm answeredForm)
        {
            // The flag is set before the request is sent, so it stays set even if sending fails.
            // The callback returns true only when it actually changed the flag.
            userManager.SaveIf((UserSettingsData data) =>
            {
                if (!data.SegmentationDone)
                {
                    data.SegmentationDone = true;
                    return true;
                }
                return false;
            });

            // The operation is built inside the try, so a null form, which makes its constructor
            // throw ArgumentNullException, is caught and logged like a network failure.
            try
            {
                var operation = new SaveSegmentationAnswersFormApiGatewayOperation(answeredForm);
                await operation.SendAsync(httpRequestManager, QueueId.ServiceRequests);
                // The user is refreshed only after the send finishes without throwing.
                await userManager.RefreshUser();
            }
            catch (Exception e)
            {
                log.Warn(e, "Segmentation form answers can not be stored, cause: " + e.Message);
            }
        }

        public async Task SaveDashboardTutorialCompleted()
        {
            // This settings update sits outside the try, so an exception from it reaches the
            // caller, unlike the UserData update below.
            userManager.SaveIf((UserSettingsData data) =>
            {
                if (!data.DashboardTutorialCompleted)
                {
                    data.DashboardTutorialCompleted = true;
                    return true;
                }
                return false;
            });
            // The same completion flag is kept on both UserSettingsData and UserData. Each
            // callback changes its flag only when it is still false.
            try
            {
                userManager.SaveIf((UserData ud) =>
                {
                    if (ud.DashboardTutorialCompleted) return false;
                    ud.DashboardTutorialCompleted = true;
                    return true; 
                });
            }
            catch (Exception e)
            {
                log.Warn(e, "DashboardTutorialCompleted attribute of UserData can not be stored, cause: " + e.Message);
            }
        }

        public async Task SaveRideTutorialCompleted()
        {
            try
            {
                // Unlike the dashboard flag, ride tutorial completion is recorded only on
                // UserData.
                userManager.SaveIf((UserData ud) =>
                {
                    if (ud.RideTutorialCompleted) return false;
                    ud.RideTutorialCompleted = true;
                    return true;
                });
            }
            catch (Exception e)
            {
                log.Warn(e, "RideTutorialCompleted attribute of UserData can not be stored, cause: " + e.Message);
            }
        }
    }
}
