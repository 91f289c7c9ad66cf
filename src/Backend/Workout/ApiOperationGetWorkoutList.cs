/*
 * Searches /interval/list for workouts either by category id or by name, always restricted to the
 * training-workout, test and training-plan kinds. A parameter is sent only when its filter value
 * is set, and the returned array is parsed into a read-only list.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.Workout
{
    public class ApiOperationGetWorkoutList : Api.ApiOperation<IReadOnlyList<WorkoutData>>
    {
        private readonly WorkoutSearchFilter filter;

        /// <summary>
        /// Example: categoryId 12 sends category=12 plus the three kinds; 0 or a negative id sends
        /// no category at all.
        /// </summary>
        public ApiOperationGetWorkoutList(int categoryId) : base(null, null)
        {
            filter = new WorkoutSearchFilter()
            {
                CategoryId = categoryId,
                WorkoutTypes = new[] { (int)WorkoutKind.TrainingWorkout, (int)WorkoutKind.Test, (int)WorkoutKind.TrainingPlan }
            };
        }

        /// <summary>
        /// A null or empty name sends no name parameter, leaving only the kind restriction.
        /// </summary>
        public ApiOperationGetWorkoutList(string name) : base(null, null)
        {
            filter = new WorkoutSearchFilter()
            {
                Name = name,
                WorkoutTypes = new[] { (int)WorkoutKind.TrainingWorkout, (int)WorkoutKind.Test, (int)WorkoutKind.TrainingPlan }
            };
        }

        protected override string Uri => "/interval/list";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            base.SetUpParameters(p);

            if (filter.CategoryId > 0)
            {
                p["category"] = filter.CategoryId.ToString();
            }

            if (!string.IsNullOrEmpty(filter.Name))
            {
                p["name"] = filter.Name;
            }

            // Neither constructor sets Limit, so this is sent only if WorkoutSearchFilter gives it
            // a positive value by default.
            if (filter.Limit > 0)
            {
                p["limit"] = filter.Limit.ToString();
            }

            if (filter.WorkoutTypes?.Length > 0)
            {
                // The kind ids go out as one JSON array string under intervaltypeid.
                p["intervaltypeid"] = fastJSON.JSON.ToJSON(filter.WorkoutTypes);
            }
        }

        protected override IReadOnlyList<WorkoutData> ParseResultArray(IList<object> json)
        {
            var list = WorkoutDataFactory.ParseWorkoutList(json);
            return list;
        }
    }
}
