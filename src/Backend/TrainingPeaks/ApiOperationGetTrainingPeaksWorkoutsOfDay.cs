/*
 * Asks the backend at "/user/interval/tpwodlist" for one user's workout entries, optionally
 * including unsupported ones. The returned JSON array becomes TrainingPeaksData through
 * TrainingPeaksDataFactory. Error code 5010 becomes ApiNotAuthorizedException, and every other
 * error goes to the base class mapping.
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;
using Sydenor.Backend.Event;

namespace Sydenor.Backend.TrainingPeaks
{
    public class ApiOperationGetTrainingPeaksWorkoutsOfDay: ApiOperation<IReadOnlyList<TrainingPeaksData>>
    {
        private const int ApiNotAuthorizedErrorCode = 5010;
        
        private readonly int userId;
        private readonly bool includeUnsupported;

        public ApiOperationGetTrainingPeaksWorkoutsOfDay(int userId, bool includeUnsupported = false)
        {
            this.userId = userId;
            this.includeUnsupported = includeUnsupported;
        }

        protected override string Uri => "/user/interval/tpwodlist";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["userid"] = userId.ToString();
            // The boolean is sent in the form ApiEventFilter.BoolToApiStr produces, not as
            // bool.ToString().
            p["include_unsupported"] = ApiEventFilter.BoolToApiStr(includeUnsupported);
        }

        protected override IReadOnlyList<TrainingPeaksData> ParseResultArray(IList<object> json)
        {
            var result = TrainingPeaksDataFactory.ParseTrainingPeakDataList(json);
            return result;
        }
        
        protected override ApiErrorException GetSpecificException(ApiError error)
        {
            // This exception is thrown from here, not returned. TrainingPeaksManager rethrows this
            // type while swallowing other failures.
            if (error.Code == ApiNotAuthorizedErrorCode) {
                throw new ApiNotAuthorizedException(error.Message);
            }
            return base.GetSpecificException(error);
        }
    }
}
