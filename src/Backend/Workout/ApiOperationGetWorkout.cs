/*
 * Fetches one workout by id from /interval/detail, the path the delete and update operations also
 * use under other HTTP methods, and parses the returned object with
 * WorkoutDataFactory.ParseWorkout.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.Workout
{
    public class ApiOperationGetWorkout : Api.ApiOperation<WorkoutData>
    {
        private readonly int workoutId;

        public ApiOperationGetWorkout(int workoutId) : base(null, null)
        {
            this.workoutId = workoutId;
        }

        protected override string Uri => "/interval/detail";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["intervalid"] = workoutId.ToString();
        }

        protected override WorkoutData ParseResultObject(IDictionary<string, object> json)
        {
            return WorkoutDataFactory.ParseWorkout(json);
        }
    }
}
