using System;
using System.Collections.Generic;
using Sydenor.Backend.Category;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Recommendation;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Route
{
    /// <summary>
    /// One user's stored route data under users/&lt;userId&gt;/routes: the route infos and category
    /// lists of the catalogue, each route's detail (details/&lt;routeId&gt;), the recommended routes
    /// (recommended) and the virtual partners chosen for each route
    /// (virtualpartners/&lt;routeId&gt;).
    /// </summary>
    public class RouteDao : CategoryItemsDao<RouteInfoData>
    {
        private const string RoutesType = "routes";

        public RouteDao(int userId) : base(userId, RoutesType)
        {
        }

        private string DetailsKey => StorageManager.CreateKey(TypeKey, "details");

        private string RecommendedKey => StorageManager.CreateKey(TypeKey, "recommended");

        private string VirtualPartnersKey => StorageManager.CreateKey(TypeKey, "virtualpartners");

        /// <summary>
        /// Null when no detail of the route is stored.
        /// </summary>
        public RouteDetailData LoadRouteDetail(int routeId)
        {
            var key = GetDetailKey(routeId);
            var detail = storage.LoadJson<RouteDetailData>(key);
            return CheckId(detail, routeId, key) ? detail : null;
        }

        /// <summary>
        /// Stores the detail and its route info, so the route is then known to Load too.
        /// </summary>
        public void AddOrUpdateDetail(int routeId, RouteDetailData detail)
        {
            if (detail == null)
            {
                throw new ArgumentNullException(nameof(detail));
            }

            detail.Id = routeId;
            storage.SaveJson(GetDetailKey(routeId), detail);
            if (detail.RouteInfo != null && detail.RouteInfo.Id == routeId)
            {
                Save(detail.RouteInfo);
            }
        }

        /// <summary>
        /// Empty when nothing is stored.
        /// </summary>
        public IReadOnlyList<RouteRecommendationData> LoadRecommended()
        {
            return storage.LoadJson<List<RouteRecommendationData>>(RecommendedKey) ?? new List<RouteRecommendationData>();
        }

        public void SaveRecommended(IReadOnlyList<RouteRecommendationData> recommended)
        {
            if (recommended == null)
            {
                throw new ArgumentNullException(nameof(recommended));
            }

            storage.SaveJson(RecommendedKey, recommended);
        }

        /// <summary>
        /// Null when no partners are stored for the route.
        /// </summary>
        public IReadOnlyList<VirtualPartnerData> LoadVirtualPartners(int routeId)
        {
            return storage.LoadJson<List<VirtualPartnerData>>(GetVirtualPartnersKey(routeId));
        }

        /// <summary>
        /// Saving null removes the stored partners of the route.
        /// </summary>
        public void SaveVirtualPartners(int routeId, IList<VirtualPartnerData> virtualPartners)
        {
            storage.SaveJson(GetVirtualPartnersKey(routeId), virtualPartners);
        }

        /// <summary>
        /// Deletes the stored route details, so every detail is downloaded again.
        /// </summary>
        public void Delete()
        {
            storage.DeleteAll(DetailsKey);
        }

        /// <summary>
        /// Deletes the catalogue data: route infos, category lists, details and recommended
        /// routes. The virtual partners the user chose are kept.
        /// </summary>
        public override void RemoveAll()
        {
            base.RemoveAll();
            storage.DeleteAll(DetailsKey);
            storage.Delete(RecommendedKey);
        }

        private string GetDetailKey(int routeId)
        {
            return StorageManager.CreateKey(DetailsKey, routeId);
        }

        private string GetVirtualPartnersKey(int routeId)
        {
            return StorageManager.CreateKey(VirtualPartnersKey, routeId);
        }
    }
}
