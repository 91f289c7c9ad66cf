/*
 * Asks the recommendation service for the next route to ride after a given route, on behalf of the
 * current user identified by their Firebase uid. A first call recommends from the route itself. A
 * later call with the returned recommendation id continues that sequence. No result and any
 * failure both come back as null, with failures logged as warnings.
 */
using System;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Sydenor.Backend.Login;
using Sydenor.Backend.Recombee.Models;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;
using Recombee.ApiClient;
using Recombee.ApiClient.ApiRequests;

namespace Sydenor.Backend.Recombee
{
    public class RecombeeManager : IRecombeeManager
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        // 1 month
        private const int RecombeeDelayInSeconds = 30 * 24 * 60 * 60;

        private readonly IOAuthTokenProvider oAuthTokenProvider;

        private readonly RecombeeClient client;

        private string FirebaseUid => oAuthTokenProvider.FirebaseUid;

        public RecombeeManager(IOAuthTokenProvider oAuthTokenProvider)
        {
            this.oAuthTokenProvider = oAuthTokenProvider;
            // The client is created once per manager from app config values and reused for every
            // request.
            client = new RecombeeClient(AppConfig.RecombeeDatabaseId, AppConfig.RecombeePrivateToken, region:AppConfig.RecombeeRegion);
        }
        
        /**
        * Calls recommendations with recombee-itemId and recommId
        * If null is given for recommId, route will be recommended from the scratch, not using recommId for that;
        * otherwise route's precalculated recommendations will be returned.
        */
        public async Task<RecombeeResult<RecombeeItemData>> RecommendRideNextRoute(string routeId, string recommId = null)
        {
            try
            {
                var recombeeRouteId = RecombeeUtils.ToRecombeeItemId(routeId, RecombeeEntityType.Route);
                // Asks for one similar item and its properties, with a rotation time of 30 × 24 ×
                // 60 × 60 = 2,592,000 seconds.
                var recommendItemsToItemRequest = new RecommendItemsToItem(recombeeRouteId, FirebaseUid, 1, scenario:"similarItems", returnProperties:true, rotationTime:RecombeeDelayInSeconds);
                var recommendNextItemsRequest = new RecommendNextItems(recommId, 1);

                // Both requests are built, but only one is sent: item-to-item when recommId is
                // null or empty, otherwise next items for that recommendation.
                var recommendResponse = await (string.IsNullOrEmpty(recommId) ? client.SendAsync(recommendItemsToItemRequest) : client.SendAsync(recommendNextItemsRequest));
                // Null-propagation makes this false for a null response or null list, and an empty
                // list also falls through to null. Only the first recommendation is used.
                if (recommendResponse?.Recomms?.Length > 0)
                {
                    return new RecombeeResult<RecombeeItemData>(recommendResponse.RecommId, recommendResponse.Recomms[0].ToRecombeeItem());
                }

                return null;
            }
            catch (Exception e)
            {
                // Exceptions, including conversion errors in ToRecombeeItem, are swallowed here
                // after logging, so callers only ever see null.
                log.Warn(e, "Failed to recommend next route for route with id: {0}", routeId);
            }

            return null;
        }
    }
}
