namespace Sydenor.Backend.Route.Recommendation
{
    /// <summary>
    /// Extra data explaining why a route was recommended.
    /// </summary>
    public class RecommendationAttributesData
    {
        // server can send null value in some cases
        public int? UsersCount;
        // server can send null value in some cases
        public int? FriendsCount;
        /// <summary>
        /// Details of the challenge behind a recommendation.
        /// </summary>
        public RecommendationChallengeAttributeData Challenge;
    }
}
