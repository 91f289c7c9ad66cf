using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Career.Histogram
{
    /// <summary>
    /// How all riders spread over the career: the count of riders at each level, and the points
    /// that mark each of the 100 percentiles, highest first.
    /// </summary>
    public class CareerHistogramData
    {
        /// <summary>
        /// Riders per level, by zero-based level index.
        /// </summary>
        [DataMember(Name = "levels")]
        public List<int> Levels { get; set; }

        /// <summary>
        /// 100 point thresholds in descending order.
        /// </summary>
        [DataMember(Name = "percentiles")]
        public List<double> Percentiles { get; set; }
    }
}
