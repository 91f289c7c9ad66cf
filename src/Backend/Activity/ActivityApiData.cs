using System;

namespace Sydenor.Backend.Activity
{
    /// <summary>
    /// A past activity as the API gives it back, e.g. to ride against as a virtual partner.
    /// </summary>
    [Serializable]
    public class ActivityApiData : ActivityData
    {
        /// <summary>
        /// Kilograms.
        /// </summary>
        public double UserWeight;
    }
}
