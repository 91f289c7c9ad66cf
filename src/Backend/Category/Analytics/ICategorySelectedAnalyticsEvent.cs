/*
 * Fluent builder for a category-screen analytics event: each With method returns the interface, so
 * calls chain, and SendAsync ends the chain.
 */
namespace Sydenor.Backend.Category.Analytics
{
    using System.Threading.Tasks;

    using Sydenor.Backend.User.Settings;

    /// <summary>
    /// Analytics event for user actions inside the category screen
    /// </summary>
    public interface ICategorySelectedAnalyticsEvent
    {
        /// <summary>
        /// Takes a nullable id, so a missing category can be passed as null.
        /// </summary>
        ICategorySelectedAnalyticsEvent WithCategoryId(int? categoryId);
        ICategorySelectedAnalyticsEvent WithOrderBy(RouteOrderType param);
        ICategorySelectedAnalyticsEvent WithOrderType(RouteOrder type);
        ICategorySelectedAnalyticsEvent WithSportProfile(SportProfile profile);
        ICategorySelectedAnalyticsEvent WithArFirst(bool arFirst);
        ICategorySelectedAnalyticsEvent WithArOnly(bool arOnly);
        Task SendAsync();
    }
}
