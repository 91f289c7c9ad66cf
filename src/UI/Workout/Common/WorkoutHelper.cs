using System;
using Sydenor.Backend.Workout;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Workout.Common
{
    /// <summary>
    /// Helpers shared by the workout views.
    /// </summary>
    public static class WorkoutHelper
    {
        /// <summary>
        /// The formatter of interval primary values of a workout type: watts, watts per kilogram
        /// with one decimal, percent of FTP or percent slope.
        /// </summary>
        public static UnitFormatter GetUnitFormatter(WorkoutType workoutType)
        {
            switch (workoutType)
            {
                case WorkoutType.Power:
                    return new UnitFormatter(Unit.Watt, 0);
                case WorkoutType.PowerWeight:
                    return new UnitFormatter(Unit.WattPerKg, 1);
                case WorkoutType.FTP:
                    return new UnitFormatter(Unit.PercentFtp, 0);
                case WorkoutType.Slope:
                    return new UnitFormatter(Unit.Percent, 0);
                default:
                    throw new ArgumentOutOfRangeException(nameof(workoutType), workoutType, null);
            }
        }
    }
}
