// Stand-in for the Recombee client's RecommendItemsToItem request: items similar to an item, for a user.
using System;
using System.Collections.Generic;

namespace Recombee.ApiClient.ApiRequests
{
    public class RecommendItemsToItem : Request
    {
        /// <summary>
        /// This stub takes only scenario, returnProperties and rotationTime of the optional
        /// parameters, while the Recombee client also takes others, such as cascadeCreate, filter
        /// and booster, which this stub cannot send.
        /// </summary>
        public RecommendItemsToItem(string itemId, string targetUserId, long count, string scenario = null,
            bool? returnProperties = null, double? rotationTime = null)
        {
            ItemId = itemId;
            TargetUserId = targetUserId;
            Count = count;
            Scenario = scenario;
            ReturnProperties = returnProperties;
            RotationTime = rotationTime;
        }

        public string ItemId { get; }

        public string TargetUserId { get; }

        public long Count { get; }

        public string Scenario { get; }

        public bool? ReturnProperties { get; }

        /// <summary>
        /// Seconds for which an item recommended to the user is held back from the user's later
        /// recommendations.
        /// </summary>
        public double? RotationTime { get; }

        public override string Path()
        {
            return $"/recomms/items/{Uri.EscapeDataString(ItemId ?? string.Empty)}/items/";
        }

        public override Dictionary<string, object> BodyParameters()
        {
            var body = new Dictionary<string, object>
            {
                ["targetUserId"] = TargetUserId,
                ["count"] = Count
            };
            if (Scenario != null)
            {
                body["scenario"] = Scenario;
            }

            if (ReturnProperties.HasValue)
            {
                body["returnProperties"] = ReturnProperties.Value;
            }

            if (RotationTime.HasValue)
            {
                body["rotationTime"] = RotationTime.Value;
            }

            return body;
        }
    }
}
