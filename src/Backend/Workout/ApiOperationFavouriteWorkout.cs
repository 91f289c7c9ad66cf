/*
 * Adds or removes a workout as a favourite through /interval/link, sending the workout id as
 * intervalid.
 */
using Sydenor.Backend.Api;
using Sydenor.Backend.Http;
using Sydenor.Backend.Route;
using System.Collections.Generic;
using System.Net.Http;

namespace Sydenor.Backend.Workout
{
    public class ApiOperationFavouriteWorkout : ApiOperation<bool>
    {
        private readonly OperationFavouriteType type;
        private readonly int workoutId;

        public ApiOperationFavouriteWorkout(int workoutId, OperationFavouriteType type) : base(null, null)
        {
            this.workoutId = workoutId;
            this.type = type;
        }

        protected override HttpMethod HttpMethod
        {
            get
            {
                // Only Add gives POST; every other value of the type gives DELETE.
                switch (type)
                {
                    case OperationFavouriteType.Add:
                        return HttpMethod.Post;

                    default:
                        return HttpMethod.Delete;
                }
            }
        }

        protected override string Uri => "/interval/link";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            // Formatted with ToString here, not with JsonConvertor.Format.
            p["intervalid"] = this.workoutId.ToString();
        }
    }
}
