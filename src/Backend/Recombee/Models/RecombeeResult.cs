/*
 * Pairs a recommendation result with the recommendation id returned alongside it, so the id can be
 * passed back to ask for follow-up items.
 */
namespace Sydenor.Backend.Recombee.Models
{
    public class RecombeeResult<T>
    {
        public string RecommId { get; }

        public T Result { get; }

        public RecombeeResult(string recommId, T result)
        {
            RecommId = recommId;
            Result = result;
        }
    }
}
