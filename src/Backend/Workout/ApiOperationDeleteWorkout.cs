/*
 * Describes a DELETE to /interval/detail that removes one workout, sending its id as intervalid
 * through JsonConvertor.Format. Error code 4058 is mapped to ApiNotFoundErrorException and also
 * added to the errors the base ignores; every other code falls through to the base behaviour.
 */
using Sydenor.Backend.Api;
using System.Collections.Generic;
using System.Net.Http;

namespace Sydenor.Backend.Workout
{
    public class ApiOperationDeleteWorkout : ApiOperation
    {
        private int workoutId;

        public ApiOperationDeleteWorkout(int workoutId)
            : base(null)
        {
            this.workoutId = workoutId;
        }

        protected override string Uri => "/interval/detail";

        protected override HttpMethod HttpMethod => HttpMethod.Delete;

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["intervalid"] = JsonConvertor.Format(workoutId);
        }

        protected override ApiErrorException GetSpecificException(ApiError error)
        {
            // Occurs when the ID record does not exist
            if (error.Code == 4058)
                return new ApiNotFoundErrorException(Error);

            return base.GetSpecificException(error);
        }

        protected override bool IsErrorIgnored(ApiError error)
        {
            // Anything the base already ignores stays ignored before the code check.
            bool ignore = base.IsErrorIgnored(error);
            if (ignore)
                return true;

            // Occurs when the ID record does not exist
            if (error.Code == 4058)
                return true;

            return false;
        }
    }
}
