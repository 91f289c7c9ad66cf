using System;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Category
{
    /// <summary>
    /// One category of a catalogue (routes, workouts) as listed by the API.
    /// </summary>
    [Serializable]
    public class CategoryData
    {
        public int Id;
        public string Name;
        public bool SuitableForCycling;
        public bool SuitableForRunning;

        /// <summary>
        /// Sport profiles other than cycling and running accept every category.
        /// </summary>
        public bool IsSuitableForSport(SportProfile profile)
        {
            if (profile == SportProfile.Cycling)
            {
                return SuitableForCycling;
            }

            if (profile == SportProfile.Running)
            {
                return SuitableForRunning;
            }

            return true;
        }
    }
}
