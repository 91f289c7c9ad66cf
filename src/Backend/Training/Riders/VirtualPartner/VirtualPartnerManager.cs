/*
 * Loads recorded riders (virtual partners) for a route, together with the activity each one
 * replays. Chosen partners come from the local route store. Their activities are downloaded
 * concurrently through the API. The pairs are gathered in a VirtualPartnerResult, which turns
 * invalid if any download returns null or a partner is added twice. A second path asks the API for
 * the current user's fastest entry on the route and loads its activity the same way.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Training.Riders.VirtualPartner
{
    public class VirtualPartnerResult
    {
        /// <summary>
        /// Starts valid, so an empty result, with no partners or no personal best, counts as valid.
        /// </summary>
        public bool IsValid { get; private set; } = true;

        private readonly System.Collections.Concurrent.ConcurrentDictionary<VirtualPartnerData, ActivityApiData> partnerDataAndActivities = new();
        
        /// <summary>
        /// A new dictionary is built on each read, leaving out partners whose activity is null.
        /// </summary>
        public System.Collections.Generic.Dictionary<VirtualPartnerData, ActivityApiData> Data =>
            partnerDataAndActivities
                .Where(k => k.Value != null)
                .ToDictionary(k => k.Key, k => k.Value);

        public void Add(VirtualPartnerData partnerData, ActivityApiData activityApiData)
        {
            if (activityApiData == null) IsValid = false;
            // A duplicate key, by the dictionary's key comparison, keeps the first entry and marks
            // the result invalid.
            if (!partnerDataAndActivities.TryAdd(partnerData, activityApiData)) IsValid = false;
        }
    }
    
    public class VirtualPartnerManager
    {
        private readonly RouteDao routeDao;
        private readonly IUserManager userManager;

        public VirtualPartnerManager(IUserManager userManager)
        {
            this.userManager = userManager;
            // The route store is bound to the user id read at construction.
            routeDao = new RouteDao(userManager.GetUser().Id);
        }

        public async Task<VirtualPartnerResult> LoadVirtualPartnersAndActivities(int routeId, CancellationToken token)
        {
            // At most the first 50 chosen partners are loaded.
            var virtualPartners = LoadChosenVirtualPartners(routeId)?.Take(50).ToList();
            if (virtualPartners == null || virtualPartners.Count == 0)
                return new VirtualPartnerResult();

            var activities = await DownloadVirtualPartnersActivities(virtualPartners, token);

            // Cancellation is checked only after all downloads finish. If the token fires earlier,
            // Task.WhenAll surfaces that through the awaited tasks.
            token.ThrowIfCancellationRequested();

            var result = new VirtualPartnerResult();

            foreach (var activity in activities)
            {
                if (activity == null)
                {
                    // Task.WhenAll returns results in input order, so a null is recorded against
                    // the partner at the position IndexOf finds. The null then marks the result
                    // invalid.
                    result.Add(virtualPartners[activities.IndexOf(activity)], null);
                    continue;
                }

                // An activity whose id matches no partner is dropped without affecting IsValid.
                var partner = virtualPartners.FirstOrDefault(p =>p.ActivityId == activity.Id);
                if (partner != null)
                    result.Add(partner, activity);
            }

            return result;
        }

        public async Task<VirtualPartnerResult> LoadVirtualPersonalBestPartnerAndActivity(int routeId, CancellationToken token)
        {
            var virtualPartnerData = await LoadPersonalBest(routeId, token);
            
            if (virtualPartnerData == null) return new VirtualPartnerResult();

            var activity = await DownloadPersonalBestActivity(virtualPartnerData, token);

            var result = new VirtualPartnerResult();
            // A failed download adds a null activity, which leaves Data empty and IsValid false.
            result.Add(virtualPartnerData, activity);
            return result;
        }
        
        public async Task<VirtualPartnerData> LoadPersonalBest(int routeId, CancellationToken token)
        {
            // One entry of this user's name, sorted by ascending time, is the fastest ride. It is
            // then tagged as the personal best.
            const int limit = 1;
            var offset = 0;
            var filter = new VirtualPartnerFilter
            {
                UserName = userManager.GetUser().Username,
                OrderBy = VirtualPartnerOrderBy.Time,
                OrderDir = VirtualPartnerOrderDirection.Ascending
            };

            var virtualPartners = await new ApiOperationGetVirtualPartners(routeId, filter, limit, offset)
                .SendAsync(token);
            var virtualPartnerData = virtualPartners?.FirstOrDefault();

            if (virtualPartnerData != null)
            {
                virtualPartnerData.Type = VirtualPartnerType.MyPersonalBest;
            }
            
            return virtualPartnerData;
        }

        public System.Collections.Generic.IReadOnlyList<VirtualPartnerData> LoadChosenVirtualPartners(int id) => routeDao.LoadVirtualPartners(id);

        public void SaveChosenVirtualPartners(int id, System.Collections.Generic.IList<VirtualPartnerData> vps) => routeDao.SaveVirtualPartners(id, vps);
        
        /// <summary>
        /// Unlike the other API calls here, this request takes no cancellation token.
        /// </summary>
        public static Task<System.Collections.Generic.IReadOnlyList<VirtualPartnerData>> GetVirtualPartners(int routeId, VirtualPartnerFilter filter, int limit, int offset)
        {
            return new ApiOperationGetVirtualPartners(routeId, filter, limit, offset).SendAsync();
        }

        private static async Task<ActivityApiData> DownloadPersonalBestActivity(VirtualPartnerData virtualPartner, CancellationToken token)
        {
            return (await DownloadVirtualPartnersActivities(new[] { virtualPartner }, token)).FirstOrDefault();
        }
        
        private static async Task<System.Collections.Generic.List<ActivityApiData>> DownloadVirtualPartnersActivities(System.Collections.Generic.IEnumerable<VirtualPartnerData> virtualPartners, CancellationToken token)
        {
            return (await Task.WhenAll(virtualPartners.Select(virtualPartner =>
                new ApiOperationGetActivity(virtualPartner.ActivityId).SendAsync(token)))).ToList();
        }
    }
}
