using System;
using System.Collections.Generic;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Challenge
{
    /// <summary>
    /// Lists the challenges with the user's registration and completion: a JSON array of objects
    /// with the names of ChallengeData's DataMember attributes ("status": "Upcoming" | "Actual" |
    /// "Finished"; dates as ISO 8601 UTC text).
    /// </summary>
    public class ApiOperationGetChallenges : ApiOperation<IReadOnlyList<ChallengeData>>
    {
        protected override string Uri => "/challenge/list";

        protected override IReadOnlyList<ChallengeData> ParseResultArray(IList<object> json)
        {
            return json.ParseList(ParseChallenge);
        }

        private static ChallengeData ParseChallenge(IDictionary<string, object> json)
        {
            Enum.TryParse(JsonConvertor.GetString(json, "status"), true, out ChallengeStatus status);
            return new ChallengeData
            {
                Id = JsonConvertor.GetInt(json, "id"),
                Title = JsonConvertor.GetString(json, "title"),
                Descshort = JsonConvertor.GetString(json, "descShort"),
                LogoUrl = JsonConvertor.GetString(json, "logoUrl"),
                Status = status,
                DateFrom = JsonConvertor.GetDateTimeUtc(json, "dateFrom"),
                DateTo = JsonConvertor.GetDateTimeUtc(json, "dateTo"),
                IsSigned = JsonConvertor.GetBool(json, "isSigned"),
                IsCompleted = JsonConvertor.GetBool(json, "isCompleted"),
                CareerPoints = JsonConvertor.GetInt(json, "careerPoints")
            };
        }
    }
}
