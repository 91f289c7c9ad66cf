/*
 * Downloads the support contact JSON from the CDN path that AppConfig resolves, and deserializes
 * it through the base CDN operation. It stamps each successful result with the current UTC time.
 * MiscApiManager later counts the cache lifetime from that stamp.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Common.Misc.CustomerCare
{
    public class CustomerCareInfoDataCdnOperation : BaseCdnOperation<CustomerCareContactData>
    {
        private const string RelativePath = "contact/support_contact.json";

        /// <summary>
        /// The default token cannot be cancelled, so a request built without one runs until the
        /// HTTP layer finishes.
        /// </summary>
        public CustomerCareInfoDataCdnOperation(CancellationToken cancellationToken = default) 
            : base(AppConfig.ResolveCdnUri(RelativePath), HttpCompletionOption.ResponseContentRead, default, cancellationToken)
        {
        }
        
        protected override async Task<CustomerCareContactData> ParseResponseAsync(HttpResponseMessage response)
        {
            var result = await base.ParseResponseAsync(response);
            // A null result from the base parser is returned untouched, without a timestamp.
            if (result != null)
            {
                result.LastUpdate = DateTime.UtcNow;
            }

            return result;
        }
    }
}
