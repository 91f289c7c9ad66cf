/*
 * Sets up simulated test riders. It maps configured genders to user genders, builds LinearSpline
 * curves for rider modes, and places each rider of a group at a starting distance on its route
 * according to a placement mode. Group preparation counts the riders first, then passes each one
 * its zero-based index and the total, so modes can divide the group by index. The split and merge
 * modes also scale each rider's power-sample base value, so that the faster group either sits
 * ahead and pulls away or sits behind and closes in. One shared Random drives every random choice
 * here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using PeldaRia.Maths;
using PeldaRia.Maths.Spline;
using PeldaRia.Utils;

namespace Sydenor.Backend.Route.TestRider
{
    /// <summary>
    /// Pomocná trída pro prace s daty testovacích spinujicich.
    /// Poskytuje metody pro načtení konfigurace testovacích spinujících a prvotní init.
    /// </summary>
    public static class TestRiderDataHelper
    {
        private static readonly Random Random = new Random();

        public static UserGender GetGender(TestRiderGender gender)
        {
            switch (gender)
            {
                case TestRiderGender.Male: return UserGender.Male;
                case TestRiderGender.Female: return UserGender.Female;
                // Female is chosen when NextDouble exceeds 0.5, so both genders are about equally
                // likely; values not listed fall back to Male.
                case TestRiderGender.Random: return Random.NextDouble() > 0.5 ? UserGender.Female : UserGender.Male;
                default: return UserGender.Male;
            }
        }

        /// <summary>
        /// Modes not listed give null instead of a curve.
        /// </summary>
        public static LinearSpline CreateCurve(TestRiderMode mode)
        {
            switch (mode)
            {
                case TestRiderMode.Constant:
                    return CreateConstantCurve();
                case TestRiderMode.ConstantRandom:
                    return CreateConstantCurve(true);
                case TestRiderMode.Attack:
                    return CreateAttackCurve();
                default:
                    return null;
            }
        }

        public static void PrepareTestRiderGroup(IEnumerable<Training.Riders.TestRider> riders, TestRidersMode mode)
        {
            int index = 0;
            // Count() walks the sequence once before the loop walks it again, so the sequence must
            // yield the same riders in the same order both times.
            int riderCount = riders.Count();
            foreach (var rider in riders)
            {
                PrepareTestRider(rider, mode, index, riderCount);
                index++;
            }
        }

        public static void PrepareTestRider(Training.Riders.TestRider rider, TestRidersMode mode, int index, int riderCount)
        {
            double routeLength = rider.Route.Length;
            switch (mode)
            {
                case TestRidersMode.OnTheStart:
                    rider.RouteDistance = 0;
                    break;
                case TestRidersMode.UniformDistribution:
                {
                    // Equal spacing from the start. For example, a 1000 m route with 4 riders
                    // gives 250 m steps, so indexes 0 to 3 sit at 0, 250, 500 and 750 and nobody
                    // starts at the finish. Through PrepareTestRiderGroup, riderCount is never 0
                    // here, because an empty group runs the loop zero times.
                    double totalDistance = routeLength / riderCount;
                    rider.RouteDistance = index * totalDistance;
                    break;
                }
                case TestRidersMode.RandomDistribution:
                    // Any distance between the start and the full route length.
                    rider.RouteDistance = Random.NextDouble(0, routeLength);
                    break;
                // In this method StartSort gets the same zero distance as OnTheStart.
                case TestRidersMode.StartSort:
                    rider.RouteDistance = 0;
                    break;
                case TestRidersMode.GroupSplit1:
                    PrepareGroupSplit1(rider, routeLength, index, riderCount);
                    break;
                case TestRidersMode.GroupSplit2:
                    PrepareGroupSplit2(rider, routeLength, index, riderCount);
                    break;
                case TestRidersMode.GroupMerge1:
                    PrepareGroupMerge1(rider, routeLength, index, riderCount);
                    break;
                case TestRidersMode.GroupMerge2:
                    PrepareGroupMerge2(rider, routeLength, index, riderCount);
                    break;
                default:
                    rider.RouteDistance = 0;
                    break;
            }
        }

        /// <summary>
        /// A flat curve from 0 to 30 with a single value: exactly 1.0, or, when random, one value
        /// drawn between 0.9 and 1.1 for the whole curve, for example 1.04 throughout.
        /// </summary>
        private static LinearSpline CreateConstantCurve(bool random = false)
        {
            var curveValue = random ? Random.NextDouble(0.9, 1.1) : 1.0;
            var curveRider1 = new LinearSpline();
            curveRider1.AddPoint(0, curveValue);
            curveRider1.AddPoint(30, curveValue);
            return curveRider1;
        }

        /// <summary>
        /// Points are flat at 1 until 5, peak at 2 at 8, fall to 1.5 at 15 and back to 1 at 20,
        /// then stay flat until 30.
        /// </summary>
        private static LinearSpline CreateAttackCurve()
        {
            var curveRider2 = new LinearSpline();
            curveRider2.AddPoint(0, 1);
            curveRider2.AddPoint(5, 1);
            curveRider2.AddPoint(8, 2);
            curveRider2.AddPoint(15, 1.5);
            curveRider2.AddPoint(20, 1);
            curveRider2.AddPoint(30, 1);
            return curveRider2;
        }

        /// <summary>
        /// The lower half of indexes, riderCount / 2 by integer division, lands in the 50 m before
        /// halfway with power halved; the rest land in the 50 m after halfway with power raised by
        /// half. For example, a 2000 m route with 5 riders puts indexes 0 and 1 between 950 and
        /// 1000 m and indexes 2 to 4 between 1000 and 1050 m. Each call multiplies BaseValue again,
        /// so preparing the same rider twice compounds the factor.
        /// </summary>
        private static void PrepareGroupSplit1(Training.Riders.TestRider rider, double routeLength, int index, int riderCount)
        {
            double halfWay = routeLength / 2;
            const float offsetM = 50;
            TestRiderSamples riderSamples = rider.GetSamples(SydenorAttribute.Power);

            if (index < riderCount / 2)
            {
                rider.RouteDistance = Random.NextDouble(halfWay - offsetM, halfWay);
                if (riderSamples != null) riderSamples.BaseValue *= 0.5;
            }
            else
            {
                rider.RouteDistance = Random.NextDouble(halfWay, halfWay + offsetM);
                if (riderSamples != null) riderSamples.BaseValue *= 1.5;
            }
        }

        /// <summary>
        /// Every rider except the last index trails within 50 m behind halfway at half power. The
        /// last one sits exactly at halfway at 1.5 times power. With a single rider, index 0 is the
        /// last and goes straight to halfway.
        /// </summary>
        private static void PrepareGroupSplit2(Training.Riders.TestRider rider, double routeLength, int index, int riderCount)
        {
            double halfWay = routeLength / 2;
            const float offsetM = 50;
            TestRiderSamples riderSamples = rider.GetSamples(SydenorAttribute.Power);

            if (index < riderCount - 1)
            {
                rider.RouteDistance = Random.NextDouble(halfWay - offsetM, halfWay);
                if (riderSamples != null) riderSamples.BaseValue *= 0.5;
            }
            else
            {
                rider.RouteDistance = halfWay;
                if (riderSamples != null) riderSamples.BaseValue *= 1.5;
            }
        }

        /// <summary>
        /// start and end lie 50 m either side of halfway. The lower half of indexes is scattered
        /// within 25 m of start at 1.5 times power, and the rest within 25 m of end at half power,
        /// so the faster group trails. For example, a 2000 m route gives start 950 and end 1050, so
        /// the ranges are 925 to 975 and 1025 to 1075.
        /// </summary>
        private static void PrepareGroupMerge1(Training.Riders.TestRider rider, double routeLength, int index, int riderCount)
        {
            const float offsetM = 50;
            double start = routeLength / 2 - offsetM;
            double end = routeLength / 2 + offsetM;
            TestRiderSamples riderSamples = rider.GetSamples(SydenorAttribute.Power);

            if (index < riderCount / 2)
            {
                rider.RouteDistance = Random.NextDouble(start - offsetM / 2, start + offsetM / 2);
                if (riderSamples !=null) riderSamples.BaseValue *= 1.5;
            }
            else
            {
                rider.RouteDistance = Random.NextDouble(end - offsetM / 2, end + offsetM / 2);
                if (riderSamples !=null) riderSamples.BaseValue *= 0.5;
            }
        }

        /// <summary>
        /// Every rider except the last forms a faster group within 25 m of start; the last rider
        /// alone sits exactly at end with half power.
        /// </summary>
        private static void PrepareGroupMerge2(Training.Riders.TestRider rider, double routeLength, int index, int riderCount)
        {
            const float offsetM = 50;
            double start = routeLength / 2 - offsetM;
            double end = routeLength / 2 + offsetM;
            TestRiderSamples riderSamples = rider.GetSamples(SydenorAttribute.Power);

            if (index < riderCount - 1)
            {
                rider.RouteDistance = Random.NextDouble(start - offsetM / 2, start + offsetM / 2);
                if (riderSamples != null) riderSamples.BaseValue *= 1.5;
            }
            else
            {
                rider.RouteDistance = end;
                if (riderSamples != null) riderSamples.BaseValue *= 0.5;
            }
        }
        
        // http://stackoverflow.com/questions/218060/random-gaussian-variables
        public static double NormalRandom(double mean, double deviation)
        {
            // Box–Muller transform: subtracting NextDouble from 1 keeps u1 in (0, 1], so Log never
            // receives zero.
            double u1 = 1.0 - Random.NextDouble();
            double u2 = 1.0 - Random.NextDouble();
            double randStdNormal = Math.Sqrt(-2.0 * Math.Log(u1)) * Math.Sin(2.0 * Math.PI * u2);

            // The draw is clamped to the range 0 to 3 × mean. For example, mean 200 and deviation
            // 20 stays within 0 to 600, and a negative draw becomes 0.
            return VTMath.Clamp(mean + deviation * randStdNormal, 0, 3 * mean);
        }
    }
}
