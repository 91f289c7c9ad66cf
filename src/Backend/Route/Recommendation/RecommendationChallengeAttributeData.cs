/*
 * Plain data identifying a challenge by id, with its name, detail URL and logo URL.
 */
namespace Sydenor.Backend.Route.Recommendation
{
    public class RecommendationChallengeAttributeData
    {
        public int ChallengeId;
        public string ChallengeName;
        public string ChallengeDetailUrl;
        public string ChallengeLogoUrl;
    }
}
