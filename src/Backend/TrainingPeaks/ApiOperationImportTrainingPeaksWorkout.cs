/*
 * Asks the backend at "/user/interval/tpwodimport" to import one workout, chosen by wodid, for a
 * user. The "interval" object of the response is parsed into WorkoutData.
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;
using Sydenor.Backend.Workout;

namespace Sydenor.Backend.TrainingPeaks
{
    public class ApiOperationImportTrainingPeaksWorkout : ApiOperation<WorkoutData>
    {
        private readonly int userId;
        private readonly int wodid;

        public ApiOperationImportTrainingPeaksWorkout(int userId, int wodid)
        {
            this.userId = userId;
            this.wodid = wodid;
        }

        protected override string Uri => "/user/interval/tpwodimport";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["userid"] = userId.ToString();
            p["wodid"] = wodid.ToString();
        }

        protected override WorkoutData ParseResultObject(IDictionary<string, object> json)
        {
            // A response without an "interval" key fails at the indexer, and a value that is not a
            // JSON object fails the cast.
            var interval = (IDictionary<string, object>) json["interval"];
            WorkoutData result = WorkoutDataFactory.ParseWorkout(interval);
            return result;
        }
    }
}
