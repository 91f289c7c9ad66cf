/*
 * Downloads a virtual group ride leader file and turns it into VirtualGroupRideLeaderData. The
 * JSON holds a route id and a timeseries string that is base64-encoded gzip of JSON mapping
 * attributes to lists of values. Every leader gets the same fixed rider settings, with an avatar
 * resolved against the CDN base URL.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Sydenor.Backend.Api;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.User;
using PeldaRia.Utils;

namespace Sydenor.Backend.Event
{
    using Http.RequestManager;
    using User.Settings;
    using Utils;

    public class VirtualGroupRideLeaderCdnOperation : BaseCdnOperation<VirtualGroupRideLeaderData>
    {
        private readonly Uri uri;

        public VirtualGroupRideLeaderCdnOperation(Uri uri, CancellationToken ct = new CancellationToken())
            : base(uri, HttpCompletionOption.ResponseContentRead, null, ct)
        {
            // A null uri is rejected here; the stored uri is used in the error message from
            // ParseResponseAsync.
            this.uri = uri ?? throw new ArgumentException(
                           $"Uri for {nameof(VirtualGroupRideLeaderCdnOperation)} is null.");
        }

        protected override async Task<VirtualGroupRideLeaderData> ParseResponseAsync(HttpResponseMessage response)
        {
            var responseString = await response.Content.ReadAsStringAsync();
            var responseJson = (IDictionary<string, object>)fastJSON.JSON.Parse(responseString);

            // A missing routeId reads as 0.
            var routeId = JsonConvertor.GetInt(responseJson, "routeId", 0);
            var gzippedTimeseries = JsonConvertor.GetString(responseJson, "timeseries");
            Dictionary<SydenorAttribute, List<double>> decodedTimeseries;

            // Any decoding or deserialization failure becomes an ArgumentException naming the
            // route id and URL, with the original exception as inner exception.
            try
            {
                var formattedTimeseries = EncoderUtils.FromBase64GzipString(gzippedTimeseries);
                decodedTimeseries = fastJSON.JSON.ToObject<Dictionary<SydenorAttribute, List<double>>>(formattedTimeseries);
            }
            catch (Exception e)
            {
                throw new ArgumentException(
                    $"Wrong timeseries format for route id: {routeId} in url {this.uri.AbsoluteUri}.", e);
            }

            // These settings do not depend on the downloaded data. The avatar path is resolved
            // relative to CdnUrl, so a CdnUrl without a trailing slash has its last path segment
            // replaced.
            var riderSettings = new RealRiderSettings()
            {
                Weight = 80,
                UserData = new UserData()
                {
                    Username = "Leader",
                    Weight = 80,
                    Gender = UserGender.Male,
                    AvatarUrl = new Uri(new Uri(AppConfig.CdnUrl), "useravatar/32266/avatar_mobile.jpg").AbsoluteUri
                }
            };

            return new VirtualGroupRideLeaderData()
            {
                RouteId = routeId,
                TimeSeries = decodedTimeseries,
                RiderSettings = riderSettings
            };
        }
    }
}
