/*
 * Keeps one route filter per sport profile, so cycling and running remember their selections
 * separately. The indexer maps a profile to its field. Any other profile gets a fresh filter on
 * every read, so changes made to it are not kept.
 */
namespace Sydenor.Backend.User.Settings
{
    public class LastSelectedRouteFilters
    {
        public ChangeRouteFilter LastRouteFilterCycling;
        public ChangeRouteFilter LastRouteFilterRunning;

        public LastSelectedRouteFilters()
        {
            LastRouteFilterCycling = new ChangeRouteFilter();
            LastRouteFilterRunning = new ChangeRouteFilter();
        }

        public ChangeRouteFilter this[SportProfile profile]
        {
            get
            {
                switch (profile)
                {
                    case SportProfile.Cycling:
                        return LastRouteFilterCycling;
                    case SportProfile.Running:
                        return LastRouteFilterRunning;
                    default:
                        return new ChangeRouteFilter();
                }
            }
        }
    }
}
