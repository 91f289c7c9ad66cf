/*
 * Renames a workout with a POST to /interval/rename and parses the response body as a bool. Error
 * code 4058 becomes ApiNotFoundErrorException and is also ignored in addition to whatever the base
 * ignores.
 */
using Sydenor.Backend.Api;
using System.Collections.Generic;
using System.Net.Http;

namespace Sydenor.Backend.Workout
{
    public class ApiOperationRenameWorkout : ApiOperation<bool>
    {
        private int workoutId;
        private string name;

        public ApiOperationRenameWorkout(int workoutId, string name) : base(null, null)
        {
            this.workoutId = workoutId;
            this.name = name;
        }

        protected override string Uri => "/interval/rename";

        protected override HttpMethod HttpMethod => HttpMethod.Post;

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["intervalid"] = JsonConvertor.Format(workoutId);
            // The name is passed through JsonConvertor.Format rather than sent raw.
            p["name"] = JsonConvertor.Format(name);
        }

        protected override bool ParseResult(object obj)
        {
            return JsonConvertor.ParseBool(obj);
        }

        protected override ApiErrorException GetSpecificException(ApiError error)
        {
            // Other codes keep the base mapping.
            if (error.Code == 4058)
                return new ApiNotFoundErrorException(Error);

            return base.GetSpecificException(error);
        }

        protected override bool IsErrorIgnored(ApiError error)
        {
            bool ignore = base.IsErrorIgnored(error);
            if (ignore)
                return true;

            if (error.Code == 4058)
                return true;

            return false;
        }
    }
}
