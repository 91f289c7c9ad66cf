using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Career.Achievements
{
    /// <summary>
    /// Loads every career achievement of a user, with the user's progress, by Firebase UID.
    /// </summary>
    public class CareerAchievementsApiGatewayOperation : BaseAuthApiGatewayOperation<List<CareerAchievementData>>
    {
        private const string PathTemplate = "/career/achievements/{0}";

        public CareerAchievementsApiGatewayOperation(string firebaseUid, CancellationToken cancellationToken = default)
            : base(HttpMethod.Get, string.Format(PathTemplate, firebaseUid), cancellationToken)
        {
        }
    }
}
