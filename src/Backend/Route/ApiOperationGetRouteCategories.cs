/*
 * Fetches route categories filtered by sport. It reuses the generic category request and changes
 * only the path and the filter parameter.
 */
using System.Collections.Generic;
using Sydenor.Backend.Category;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Route
{
    public class ApiOperationGetRouteCategories : ApiOperationGetCategories
    {
        private readonly SportProfile sportProfile;

        public ApiOperationGetRouteCategories(SportProfile sportProfile)
        {
            this.sportProfile = sportProfile;
        }
        
        protected override string Uri => "/route/categories";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            // Cycling sets suitableforcycling=1 and Running sets suitableforrunning=1. Any other
            // profile adds no filter parameter at all.
            switch (sportProfile)
            {
                case SportProfile.Cycling:
                    p["suitableforcycling"] = "1";
                    break;
                case SportProfile.Running:
                    p["suitableforrunning"] = "1";
                    break;
            }
        }
    }
}
