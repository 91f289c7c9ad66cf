/*
 * Builds links into the user's web account for the training diary and for a single activity. Each
 * relative path is turned into a sign-in link through WebLoginUrl and the token provider. If that
 * fails, the plain page address under the same site is returned instead, so callers still get a
 * link when sign-in cannot be prepared.
 */
using System;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using JetBrains.Annotations;
using PeldaRia.Logging;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Login;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Api
{
    /// <summary>
    /// Pages of the user's web account (AppConfig.MyWeb), opened signed in when possible and
    /// plainly otherwise; never throws.
    /// </summary>
    [UsedImplicitly]
    public class MySydenorUris
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(MySydenorUris));

        private const string TrainingDiaryPath = "training-diary";
        private const string ActivityDetailPath = "activities/";

        private readonly IOAuthTokenProvider oAuthTokenProvider;

        public MySydenorUris(IOAuthTokenProvider oAuthTokenProvider)
        {
            this.oAuthTokenProvider = oAuthTokenProvider;
        }

        public Task<string> GetUrlForTrainingDiary()
        {
            return GetUrl(TrainingDiaryPath);
        }

        public Task<string> GetUrlForActivityDetail(string activityId)
        {
            // The id is URL-encoded so that characters such as '/' or '?' stay inside one path
            // segment rather than changing the path or starting a query.
            return GetUrl(ActivityDetailPath + HttpUtils.UrlEncode(activityId));
        }

        private async Task<string> GetUrl(string path)
        {
            var site = new Uri(AppConfig.MyWeb);
            try
            {
                return (await WebLoginUrl.CreateAsync(oAuthTokenProvider, site, path).ConfigureAwait(false)).ToString();
            }
            catch (Exception e)
            {
                // Every exception from building the signed-in link ends up here; the fallback uses
                // the same site and path without sign-in.
                log.Warn(e, "Cannot create signed-in link, the page opens signed out: " + path);
                return HttpUtils.CreateEndpointUri(site, path).ToString();
            }
        }
    }
}
