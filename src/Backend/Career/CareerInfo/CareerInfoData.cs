using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Career.CareerInfo
{
    /// <summary>
    /// A user's career standing; Id is the user id.
    /// </summary>
    public class CareerInfoData : BaseData
    {
        /// <summary>
        /// Every point ever earned; the career level follows this sum.
        /// </summary>
        [DataMember(Name = "sydenorPointsOverall")]
        public int SydenorPointsOverall { get; set; }

        /// <summary>
        /// Points earned and not yet spent.
        /// </summary>
        [DataMember(Name = "sydenorPointsSpendable")]
        public int SydenorPointsSpendable { get; set; }

        /// <summary>
        /// Multiplies the points a ride earns.
        /// </summary>
        [DataMember(Name = "sydenorPointsCoefficient")]
        public double SydenorPointsCoefficient { get; set; } = 1.0;

        [DataMember(Name = "careerFtp")]
        public int CareerFtp { get; set; }

        /// <summary>
        /// When each level was reached (UTC), by level id.
        /// </summary>
        [DataMember(Name = "history")]
        public SortedDictionary<string, DateTime> History { get; set; }
    }
}
