/*
 * Uploads a workout file to /interval/import with POST and a caller-chosen timeout, then reads
 * back whether the workout is new together with the parsed workout.
 */
using Sydenor.Backend.Api;
using PeldaRia.Utils;
using System.Collections.Generic;
using System.Net.Http;

namespace Sydenor.Backend.Workout
{
    public class ApiOperationImportWorkout : ApiOperation<WorkoutImportResultData>
    {
        private WorkoutImportRequestData requestData;

        public ApiOperationImportWorkout(WorkoutImportRequestData requestData, System.TimeSpan operationTimeout,
            ApiManager apiManager = null) : base(operationTimeout, apiManager, null)
        {
            this.requestData = requestData;
        }

        protected override string Uri => "/interval/import";

        protected override HttpMethod HttpMethod => HttpMethod.Post;

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            // The file content is gzip-compressed and Base64-encoded into a single string
            // parameter.
            p["file"] = EncoderUtils.ToBase64GzipString(this.requestData.Content);
            p["filename"] = this.requestData.FileName;

            // The instance no longer holds the content after this, so a second call dereferences
            // null.
            this.requestData = null;
        }

        /// <summary>
        /// A missing "interval" key makes the indexer throw; a value that is not a dictionary
        /// reaches ParseWorkout as null.
        /// </summary>
        protected override WorkoutImportResultData ParseResultObject(IDictionary<string, object> json)
        {
            return new WorkoutImportResultData()
            {
                IsNew = JsonConvertor.GetBool(json, "isnew", false),
                Workout = WorkoutDataFactory.ParseWorkout(json["interval"] as IDictionary<string, object>)
            };
        }
    }
}
