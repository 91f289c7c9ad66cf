/*
 * Parses an extend-trial deep link that requires a campaign-id query parameter. If the parameter
 * is missing, construction throws an ArgumentException naming the host, the missing parameter and
 * the full link.
 */
using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
    public class ExtendTrialDeepLinkMessage : BaseSydenorDeepLinkMessage
    {
        public const string UriHostAction = "extend-trial";
        
        private const string CampaignIdParameterCaption = "campaign-id";
        
        public string CampaignId { get; }

        public ExtendTrialDeepLinkMessage(Uri uri) : base(UriHostAction, uri)
        {
            var parameters = ParseParametersFromUri(uri);
            if (!TryGetParameter(parameters, CampaignIdParameterCaption, out var campaignId)) {
                throw new ArgumentException($"Cannot process deeplink: '{uri.Host}'. Missing parameter: '{CampaignIdParameterCaption}' in the url: {uri.OriginalString}");
            }
            
            // The campaign id is kept as a string and is not parsed as a number.
            CampaignId = campaignId;
        }
    }
}
