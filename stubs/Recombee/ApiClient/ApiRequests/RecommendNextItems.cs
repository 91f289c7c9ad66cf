// Stand-in for the Recombee client's RecommendNextItems request: the next items of an earlier recommendation.
using System;
using System.Collections.Generic;

namespace Recombee.ApiClient.ApiRequests
{
    public class RecommendNextItems : Request
    {
        public RecommendNextItems(string recommId, long count)
        {
            RecommId = recommId;
            Count = count;
        }

        public string RecommId { get; }

        public long Count { get; }

        public override string Path()
        {
            return $"/recomms/next/items/{Uri.EscapeDataString(RecommId ?? string.Empty)}";
        }

        public override Dictionary<string, object> BodyParameters()
        {
            return new Dictionary<string, object> { ["count"] = Count };
        }
    }
}
