using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Activity
{
    public static class ActivityHelper
    {
        /// <summary>
        /// Seconds of 1 Hz samples in each zone. A zone's Value is its lower bound; a zone reaches
        /// up to the next one's Value, the last is open and values below the first count in the
        /// first. NaN samples count nowhere.
        /// </summary>
        public static List<double> GetTimeInZones(List<UserZoneData> zones, IEnumerable<double> samples)
        {
            var times = new List<double>(new double[zones.Count]);
            if (zones.Count == 0)
            {
                return times;
            }

            foreach (var sample in samples)
            {
                if (double.IsNaN(sample))
                {
                    continue;
                }

                var zone = 0;
                for (var i = zones.Count - 1; i > 0; i--)
                {
                    if (sample >= zones[i].Value)
                    {
                        zone = i;
                        break;
                    }
                }

                times[zone] += 1;
            }

            return times;
        }

        /// <summary>
        /// Each zone's share of the valid samples, in percent; all 0 without valid samples.
        /// </summary>
        public static List<double> GetPercentTimeInZones(List<UserZoneData> zones, IEnumerable<double> samples)
        {
            var times = GetTimeInZones(zones, samples);
            var total = times.Sum();
            return times.Select(time => total > 0 ? time / total * 100 : 0).ToList();
        }
    }
}
