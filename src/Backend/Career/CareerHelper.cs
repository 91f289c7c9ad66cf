/*
 * Computes career points from duration, scaled by an intensity factor that a linear spline derives
 * from the ratio of peak power to career FTP. The spline, the points number format and the
 * achievement rule map are all built once in the static constructor. Display helpers format points
 * with space-separated thousands and turn UTC dates into local short dates. The rule map ties each
 * achievement sample attribute to goal rules that either overwrite the goal or add to it, using
 * the value found under the sample key.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Sydenor.Backend.Career.Achievements;
using PeldaRia.Maths;
using PeldaRia.Maths.Spline;

namespace Sydenor.Backend.Career
{
    public static class CareerHelper
    {
        /// <summary>
        /// Upper clamp bounds applied to peak power and FTP before GetIntensityFactor takes their
        /// ratio.
        /// </summary>
        private const double MaximalPower     = 1500.0;
        private const double MaximalCareerFtp = 500.0;

        public const double MinimalCareerFtp     = 50.0;
        public const double SydenorPointsTimeCoefficient = 0.1;
        public const double BasePpFtpRatio  = 0.80;
        public const int    GrossMetabolicEfficiencyPercentage = 25;

        /// <summary>
        /// Maps the peak-power/FTP ratio to an intensity factor; the control point at
        /// BasePpFtpRatio (0.80) yields exactly 1.0.
        /// </summary>
        private static readonly LinearSpline tIMapper;

        static CareerHelper()
        {
            tIMapper = new LinearSpline();
            tIMapper.AddPoint(0.50, 0.85);
            tIMapper.AddPoint(0.59, 0.88);
            tIMapper.AddPoint(0.735, 0.958);
            tIMapper.AddPoint(BasePpFtpRatio, 1.0);
            tIMapper.AddPoint(0.90, 1.07);
            tIMapper.AddPoint(1.00, 1.15);
            tIMapper.AddPoint(1.05, 1.22);
            tIMapper.AddPoint(1.12, 1.30);
            tIMapper.AddPoint(1.20, 1.40);
            SydenorPointsFormatInfo = new NumberFormatInfo() { NumberGroupSeparator = " " };
            AchievemenstGoalsRulesMap = CreateAchievementsMapping();
        }

        public static double MinIntensityFactor => tIMapper.FirstY;
        
        public static double MaxIntensityFactor => tIMapper.LastY;

        /// <summary>
        /// Points are duration × 0.1 × intensity factor × pointsCoef; 600 of duration at factor
        /// 1.15 with coefficient 1 gives 69. instantPower only gates the result: NaN or
        /// non-positive power returns 0, as does NaN or non-positive duration, and
        /// intensityFactorOut then stays 0.
        /// </summary>
        public static double CalculateSydenorPoints(double instantPower, double peakPower, double duration, double careerFtp, bool useIntensityFactor, double pointsCoef, out double intensityFactorOut)
        {
            intensityFactorOut = 0.0;
            
            if (Double.IsNaN(instantPower) || instantPower <= 0.0)
            {
                return 0.0;
            }

            if (Double.IsNaN(duration))
            {
                return 0.0;
            }

            duration = Math.Max(duration, 0.0);
            
            if (duration <= 0.0)
            {
                return 0.0;
            }

            double intensityFactor = 1.0;
            // When the factor is disabled, or GetIntensityFactor returns NaN because FTP is below
            // the minimum or an input is NaN, the neutral factor 1.0 is used.
            if (useIntensityFactor)
            {
                intensityFactor = GetIntensityFactor(peakPower, careerFtp);
                if (Double.IsNaN(intensityFactor))
                {
                    intensityFactor = 1.0;
                }
            }

            intensityFactorOut = intensityFactor;
            return duration * SydenorPointsTimeCoefficient * intensityFactor * pointsCoef;
        }

        /// <summary>
        /// Returns NaN instead of clamping when FTP is under MinimalCareerFtp, so a too-low FTP is
        /// reported rather than raised to 50.
        /// </summary>
        public static double GetIntensityFactor(double peakPower, double ftp)
        {
            if (Double.IsNaN(peakPower) || Double.IsNaN(ftp) ||
                ftp < MinimalCareerFtp)
            {
                return Double.NaN;
            }

            // Clamping bounds the ratio: peak 300 against FTP 300 gives 1.0, which the spline maps
            // to 1.15, and an FTP of 800 is treated as 500.
            peakPower = peakPower.Clamp(0, MaximalPower);
            ftp = ftp.Clamp(MinimalCareerFtp, MaximalCareerFtp);
            var cardo5Pp = peakPower / ftp;
            return tIMapper.Y(cardo5Pp);
        }
        
        private static readonly NumberFormatInfo SydenorPointsFormatInfo;

        /// <summary>
        /// The n0 format drops decimals and groups thousands with a space, so 1234567 becomes "1
        /// 234 567".
        /// </summary>
        public static string FormatSydenorPoints(int points)
        {
            return points.ToString("n0", SydenorPointsFormatInfo); 
        }

        public static int RoundSydenorPoints(double points)
        {
            // The cast truncates toward zero: 12.9 gives 12 and -1.5 gives -1.
            return (int)points;
        }
        
        public static string FormatDate(DateTime dateUtc)
        {
            // ToLocalTime returns a value of Kind Local unchanged and treats an Unspecified value
            // as UTC; the short date pattern follows the current culture.
            var dateLocal = dateUtc.ToLocalTime();
            return dateLocal.ToShortDateString();
        }
        
        /// <summary>
        /// The read-only wrapper stops keys from being added or replaced, but each rule list it
        /// holds is still an ordinary List.
        /// </summary>
        public static readonly ReadOnlyDictionary<CareerAchievementSampleAttribute, List<CareerAchievementGoalCalculationRule>> AchievemenstGoalsRulesMap;

        private static ReadOnlyDictionary<CareerAchievementSampleAttribute, List<CareerAchievementGoalCalculationRule>> CreateAchievementsMapping()
        {
            // Kilocalorie, distance and elevation samples overwrite their goal with the latest
            // value, while time samples accumulate into moving time.
            var dict = new Dictionary<CareerAchievementSampleAttribute, List<CareerAchievementGoalCalculationRule>>
            {
                {
                    CareerAchievementSampleAttribute.KCal, new List<CareerAchievementGoalCalculationRule>
                    {
                        new CareerAchievementGoalCalculationRule(CareerInAppUpdateableAchievementsGoals.KCalBurned, SetValueDefaultFunc)
                    }
                },
                {
                    CareerAchievementSampleAttribute.Distance , new List<CareerAchievementGoalCalculationRule>
                    {
                        new CareerAchievementGoalCalculationRule(CareerInAppUpdateableAchievementsGoals.DistanceInMeters, SetValueDefaultFunc)
                    }
                },
                {
                    CareerAchievementSampleAttribute.Elevation, new List<CareerAchievementGoalCalculationRule>
                    {
                        new CareerAchievementGoalCalculationRule(CareerInAppUpdateableAchievementsGoals.ElevationInMeters, SetValueDefaultFunc)
                    }
                },
                {
                    CareerAchievementSampleAttribute.Time, new List<CareerAchievementGoalCalculationRule>
                    {
                        new CareerAchievementGoalCalculationRule(CareerInAppUpdateableAchievementsGoals.MovingTimeInSeconds, AddValueDefaultFunc)
                    }
                }
            };
            return new ReadOnlyDictionary<CareerAchievementSampleAttribute, List<CareerAchievementGoalCalculationRule>>(dict);
        }

        private static void AddValueDefaultFunc(CareerAchievementGoalData goal, Dictionary<string,double> values)
        {
            // A missing or NaN sample leaves the goal untouched, both here and in
            // SetValueDefaultFunc.
            if(TryGetGoalValue(values, SydenorAchievementSampleKey, out var value))
            {
                goal.Value += value;
            }
        }
        
        private static void SetValueDefaultFunc(CareerAchievementGoalData goal, Dictionary<string,double> values)
        {
            if(TryGetGoalValue(values, SydenorAchievementSampleKey, out var value))
            {
                goal.Value = value;
            }
        }
        
        public const string SydenorAchievementSampleKey = "sample";
        public const string SydenorAchievementSecondsKey = "seconds";
        
        public static bool TryGetGoalValue(Dictionary<string, double> values, string sampleKey, out double value)
        {
            // A NaN stored under the key counts as absent, though value is still set to NaN.
            return values.TryGetValue(sampleKey, out value) && !Double.IsNaN(value);
        }
    }
}
