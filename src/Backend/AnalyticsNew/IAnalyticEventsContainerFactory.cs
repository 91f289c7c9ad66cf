/*
 * Creates event containers; a user can be registered with it and unregistered again.
 */
namespace Sydenor.Backend.AnalyticsNew
{
    using Sydenor.Backend.AnalyticsNew.Model;

    public interface IAnalyticEventsContainerFactory
    {
        AnalyticEventsContainer Create();

        void RegisterUser(User.UserData userData);

        void UnregisterUser();
    }
}
