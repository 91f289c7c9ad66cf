/*
 * Builds workout, interval, instruction and effort objects from dictionaries decoded from the
 * interval API's JSON. Each field is read by its JSON key through JsonConvertor. List parsing runs
 * each element through the matching single-object parser, and ParseWorkout fills its interval and
 * instruction lists the same way with the private parsers.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Workout
{
    /// <summary>
    /// Turns the interval API's JSON into workouts and efforts. Durations and times are in
    /// seconds; type and certification are the numbers of WorkoutType and WorkoutCertification.
    /// </summary>
    public static class WorkoutDataFactory
    {
        public static WorkoutData ParseWorkout(IDictionary<string, object> json)
        {
            // A null object gives a null workout rather than one with default fields.
            if (json == null)
            {
                return null;
            }

            // Type and certification are cast from their numbers without a range check, so an
            // unknown number becomes an enum value with no name. If parsing the intervals or
            // instructions gives null, an empty list takes its place, so those two lists are never
            // null.
            return new WorkoutData
            {
                Id = JsonConvertor.GetInt(json, "id"),
                Name = JsonConvertor.GetString(json, "name"),
                Type = (WorkoutType) JsonConvertor.GetInt(json, "type"),
                Certification = (WorkoutCertification) JsonConvertor.GetInt(json, "certification"),
                AuthorUserId = JsonConvertor.GetInt(json, "author_id"),
                AuthorName = JsonConvertor.GetString(json, "author_name"),
                Description = JsonConvertor.GetString(json, "description"),
                Tss = JsonConvertor.GetFloat(json, "tss"),
                If = JsonConvertor.GetFloat(json, "if"),
                Duration = JsonConvertor.GetFloat(json, "duration"),
                VideoPreviewUrl = JsonConvertor.GetString(json, "video_preview_url"),
                VideoUrl = JsonConvertor.GetString(json, "video_url"),
                IsFavourite = JsonConvertor.GetBool(json, "is_favourite"),
                PromoPictureUrl = JsonConvertor.GetString(json, "promo_picture_url"),
                Intervals = JsonConvertor.GetJsonArray(json, "intervals").ParseList(ParseInterval) ?? new List<WorkoutIntervalData>(),
                Instructions = JsonConvertor.GetJsonArray(json, "instructions").ParseList(ParseInstruction) ?? new List<WorkoutInstructionData>(),
                RecommendedRouteId = JsonConvertor.GetInt(json, "recommended_route_id")
            };
        }

        public static IReadOnlyList<WorkoutData> ParseWorkoutList(IList<object> json)
        {
            return json.ParseList(ParseWorkout);
        }

        public static List<WorkoutEffortData> ParseWorkoutEffortList(IList<object> json)
        {
            return json.ParseList(ParseWorkoutEffort);
        }

        private static WorkoutIntervalData ParseInterval(IDictionary<string, object> json)
        {
            return new WorkoutIntervalData
            {
                Id = JsonConvertor.GetInt(json, "id"),
                Duration = JsonConvertor.GetFloat(json, "duration"),
                PrimaryValue = JsonConvertor.GetFloat(json, "primary_value"),
                SecondaryValue = JsonConvertor.GetFloat(json, "secondary_value")
            };
        }

        private static WorkoutInstructionData ParseInstruction(IDictionary<string, object> json)
        {
            return new WorkoutInstructionData
            {
                Time = JsonConvertor.GetFloat(json, "time"),
                Duration = JsonConvertor.GetFloat(json, "duration"),
                Text = JsonConvertor.GetString(json, "text")
            };
        }

        /// <summary>
        /// The duration arrives in seconds and becomes a TimeSpan, so 3600 gives one hour. Tss and
        /// If pass NaN as the extra GetFloat argument, which the workout parser does not do.
        /// </summary>
        private static WorkoutEffortData ParseWorkoutEffort(IDictionary<string, object> json)
        {
            return new WorkoutEffortData
            {
                Id = JsonConvertor.GetInt(json, "id"),
                Date = JsonConvertor.GetDateTimeUtc(json, "date"),
                Duration = TimeSpan.FromSeconds(JsonConvertor.GetFloat(json, "duration")),
                Tss = JsonConvertor.GetFloat(json, "tss", float.NaN),
                If = JsonConvertor.GetFloat(json, "if", float.NaN)
            };
        }
    }
}
