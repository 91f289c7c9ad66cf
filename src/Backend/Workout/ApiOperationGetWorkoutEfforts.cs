/*
 * Requests one user's recorded efforts on a workout with GET from interval/passes, keyed by
 * workout id and nickname, and parses the returned array with
 * WorkoutDataFactory.ParseWorkoutEffortList.
 */
using Sydenor.Backend.Api;
using Sydenor.Backend.Http;
using System.Collections.Generic;
using System.Net.Http;

namespace Sydenor.Backend.Workout
{
    public class ApiOperationGetWorkoutEfforts : ApiOperation<List<WorkoutEffortData>>
    {
        /// <summary>
        /// Sent as limit together with orderby=date and orderdir=desc, so at most five results are
        /// requested in descending date order.
        /// </summary>
        private const int ResultsLimit = 5;
        private const string OrderBy = "date";
        private const string OrderByDirection = "desc";

        private int workoutId;
        private string userName;

        public ApiOperationGetWorkoutEfforts(int workoutId, string userName) : base(null, null)
        {
            this.workoutId = workoutId;
            this.userName = userName;
        }
        
        protected override HttpMethod HttpMethod => HttpMethod.Get;

        protected override string Uri => "interval/passes";
        
        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            // Base parameters are added first, so any of the same name are overwritten by the keys
            // set below.
            base.SetUpParameters(p);
            p["intervalid"] = workoutId.ToString();
            p["nickname"] = userName;
            p["limit"] = ResultsLimit.ToString();
            p["orderby"] = OrderBy;
            p["orderdir"] = OrderByDirection;
        }

        protected override List<WorkoutEffortData> ParseResultArray(IList<object> json)
        {
            return WorkoutDataFactory.ParseWorkoutEffortList(json);
        }
    }
}
