// Stand-in for the Recombee client's RecommendationResponse: the id of a recommendation and its items.
namespace Recombee.ApiClient.Bindings
{
    public class RecommendationResponse
    {
        public RecommendationResponse(string recommId, Recommendation[] recomms)
        {
            RecommId = recommId;
            Recomms = recomms;
        }

        /// <summary>
        /// Asks for further items of this recommendation (RecommendNextItems).
        /// </summary>
        public string RecommId { get; }

        public Recommendation[] Recomms { get; }
    }
}
