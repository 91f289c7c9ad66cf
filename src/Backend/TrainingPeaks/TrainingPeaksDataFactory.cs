/*
 * Turns a JSON array of entry objects into TrainingPeaksData. Each element goes through
 * TryParseTrainingPeakData. That method reads "id", "completed" and "ftp_tp" from the top level
 * and hands the nested "interval" object to WorkoutDataFactory.
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;
using Sydenor.Backend.Workout;

namespace Sydenor.Backend.TrainingPeaks
{
    public static class TrainingPeaksDataFactory
    {
        public static IReadOnlyList<TrainingPeaksData> ParseTrainingPeakDataList(
            IEnumerable<object> json)
        {
            // A null array gives null, not an empty list.
            if (json == null) return null;
            var result = JsonConvertor.ParseList(json, TryParseTrainingPeakData);
            return result;
        }

        public static TrainingPeaksData TryParseTrainingPeakData(IDictionary<string, object> json)
        {
            // A null or empty dictionary gives null instead of an entry with default values.
            if (json != null && json.Count > 0) {
                var result = ParseIntervalTpData(json);
                return result;
            }

            return null;
        }

        private static TrainingPeaksData ParseIntervalTpData(IDictionary<string, object> json)
        {
            var intervalJson = JsonConvertor.GetJsonObject(json, "interval");
            
            var data = new TrainingPeaksData {
                Id = JsonConvertor.GetInt(json, "id"),
                Completed = JsonConvertor.GetBool(json, "completed"),
                Ftp_tp = JsonConvertor.GetIntNullable(json, "ftp_tp"),
                Workout = WorkoutDataFactory.ParseWorkout(intervalJson)
            };
            
            return data;
        }
    }
}
