/*
 * Replaces a workout's details with a PUT to /interval/detail, sending the id as intervalid and
 * the WorkoutUpdateData object serialized by fastJSON as interval. Error code 4058 gets the same
 * not-found mapping and ignore rule as delete and rename.
 */
using Sydenor.Backend.Api;
using System.Collections.Generic;
using System.Net.Http;

namespace Sydenor.Backend.Workout
{
    public class ApiOperationUpdateWorkout : ApiOperation
    {
        private readonly int workoutId;
        private readonly WorkoutUpdateData data;

        public ApiOperationUpdateWorkout(int workoutId, WorkoutUpdateData data) : base(null)
        {
            this.workoutId = workoutId;
            this.data = data;
        }

        protected override string Uri => "/interval/detail";

        protected override HttpMethod HttpMethod => HttpMethod.Put;

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["intervalid"] = JsonConvertor.Format(workoutId);
            // The whole update object becomes a single JSON string parameter.
            p["interval"] = fastJSON.JSON.ToJSON(data);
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
            // Errors the base ignores stay ignored before the code check.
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
