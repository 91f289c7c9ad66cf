/*
 * Works out how much a rider gains from drafting behind the other AR riders, and what that gain
 * saves in power. Update collects every rider that is not excluded and scores each one. The score
 * uses the gap along the route and the lane offset, each mapped through a piecewise-linear curve.
 * The scores are combined into the current factor and into a factor projected forward by
 * prediction 2 using each rider's Speed and DeltaLane. The current factor then goes to the physics
 * model's drag coefficient to give the saving. Reset, or a frame with no rider giving a factor,
 * leaves Distance as NaN, which IsDraftingActive reads as no drafting.
 */
using System.Collections.Generic;
using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.Training.Riders;
using PeldaRia.AR;
using PeldaRia.Maths.Spline;
using UnityEngine;

namespace Sydenor.Backend.Training.Drafting
{
    public class DraftingController
    {
        public const float MaxDraftingDistance = 15;
        public const float BestDraftingDistance = 3f;
        public const float MinDraftingDistance = 1f;

        public HashSet<int> ExcludedRiderIds { get; } = new HashSet<int>();

        /// <summary>
        /// Gap-to-factor curve: rises from 0 at a gap of 1 to 1 at 3, then falls to 0 at 15. For
        /// example, a gap of 9 gives (15-9)/12 = 0.5.
        /// </summary>
        private static readonly LinearSpline DraftingDistanceCurve;
        /// <summary>
        /// Lane-offset curve: 1 at an offset of 0.5 or less, falling to 0 at 1.5. An offset of 1
        /// gives 0.5.
        /// </summary>
        private static readonly LinearSpline DraftingLaneCurve;
        private readonly List<ARLaneObject> draftableRiders = new List<ARLaneObject>();

        static DraftingController()
        {
            DraftingDistanceCurve = new LinearSpline();
            DraftingDistanceCurve.AddPoint(1, 0);
            DraftingDistanceCurve.AddPoint(3, 1);
            DraftingDistanceCurve.AddPoint(15, 0);

            DraftingLaneCurve = new LinearSpline();
            DraftingLaneCurve.AddPoint(.5, 1);
            DraftingLaneCurve.AddPoint(1.5, 0);
        }

        public DraftingController(int riderId, RiderPhysics physicalModel)
        {
            RiderId = riderId;
            PhysicalModel = physicalModel;
        }

        public int RiderId { get; }
        public RiderPhysics PhysicalModel { get; }
        public float Factor { get; private set; }
        public float FactorPrediction { get; private set; }
        /// <summary>
        /// Past the best gap, the larger of the current and predicted factor is used, so resistance
        /// can follow a rider who is closing in. A NaN Distance fails the comparison, so Factor is
        /// used then.
        /// </summary>
        public float FactorForResistanceControl => Distance > BestDraftingDistance ? Mathf.Max(Factor, FactorPrediction) : Factor;
        public float Distance { get; private set; }
        public double PowerSaving { get; private set; }
        public double PowerPercentSaving { get; private set; }
        public bool IsDraftingActive => !float.IsNaN(Distance);
        
        public void Update(double slope, double speed, ARLaneObjectsController arRidersController)
        {
            // A negative speed, a missing controller or a rider not found in ArRiders clears every
            // output instead of keeping stale values.
            if(speed < 0 || arRidersController == null || !arRidersController.ArRiders.TryGetValue(RiderId, out var mainRider))
            {
                Reset();
                return;
            }

            // The list is reused on every call. The main rider stays in it unless excluded, and
            // ComputeDraftingParameter skips it by reference.
            draftableRiders.Clear();

            foreach (var item in arRidersController.ArRiders)
            {
                if (ExcludedRiderIds.Contains(item.Key))
                    continue;

                draftableRiders.Add(item.Value);
            }

            (Factor, Distance) = ComputeDraftingParameter(mainRider, draftableRiders, 0);
            (FactorPrediction, _) = ComputeDraftingParameter(mainRider, draftableRiders, 2);
            (PowerSaving, PowerPercentSaving) = GetPowerSaving(Factor, slope, speed);
        }

        public void Reset()
        {
            Factor = 0;
            FactorPrediction = 0;
            Distance = float.NaN;
            PowerSaving = 0;
            PowerPercentSaving = 0;
        }

        internal static (float factor, float distance) ComputeDraftingParameter(ARLaneObject mainRider, IEnumerable<ARLaneObject> arRiders, float prediction)
        {
            // bestDistance stays NaN unless some rider gives a factor above 0, so a frame with no
            // draft reports NaN distance.
            float bestFactor = 0, bestDistance = float.NaN, totalFactor = 0;

            if (mainRider == null)
                return (0, bestDistance);

            foreach (var rider in arRiders)
            {
                if (rider == mainRider)
                    continue;

                var (xFactor, distance) = GetRiderDraftingParameter(mainRider, rider, prediction);

                if (xFactor > bestFactor)
                {
                    bestFactor = xFactor;
                    bestDistance = distance;
                }

                totalFactor += xFactor;
            }

            // The best rider counts 0.9 and all the others together count 0.1. For example,
            // factors 0.8 and 0.5 give 0.72 + 0.05 = 0.77, clamped to the range 0..1.
            return (Mathf.Clamp01(0.9f * bestFactor + 0.1f * (totalFactor - bestFactor)), bestDistance);
        }

        internal static (float factor, float distance) GetRiderDraftingParameter(ARLaneObject target, ARLaneObject other, float prediction)
        {
            // The gap is positive when the other rider is ahead. Worked example: other at 105 with
            // speed 10, target at 100 with speed 11, prediction 2 gives 125 - 122 = 3.
            var distance = other.Distance + other.Speed * prediction - (target.Distance + target.Speed * prediction);
            var baseFactor = (float)DraftingDistanceCurve.Y(distance);
            // A zero factor returns NaN distance, so a rider out of range can never become the
            // best distance.
            if (baseFactor == 0)
                return (0.0f, float.NaN);
            
            var laneOffset = Mathf.Abs(other.Lane + other.DeltaLane * prediction - (target.Lane + target.DeltaLane * prediction));
            var laneFactor = (float)DraftingLaneCurve.Y(laneOffset);

            return (Mathf.Clamp01(baseFactor * laneFactor), distance);
        }

        internal (double powerSaving, double percentSaving) GetPowerSaving(float draftingFactor, double slope, double speed)
        {
            // Without drafting, the physics model is not queried and both savings are zero.
            if (draftingFactor <= 0.0)
                return (0, 0.0);

            var cwOrig = PhysicalModel.GetCw(slope);
            var cwDraft = PhysicalModel.GetCw(slope, draftingFactor);

            var originalForces = PhysicalModel.GetOpposingForce(speed, slope, 0);
            
            return ComputePowerSaving(speed, cwOrig, cwDraft, originalForces);
        }

        internal static (double powerSaving, double percentSaving) ComputePowerSaving(double speed, double cwOrig, double cwDraft, OpposingForce forceOrig)
        {
            // reduceRatio is the fraction by which the drag coefficient drops. Gravity counts
            // toward the total only when it is positive. Example: drag 20, rolling 5, gravity -3,
            // ratio 0.3, speed 10 gives a saving of 60 and 0.3*20/25*100 = 24 percent.
            var reduceRatio = 1 - cwDraft / cwOrig;
            var powerSaving = forceOrig.Drag * speed * reduceRatio;
            var totalOpposingForce = forceOrig.Drag + forceOrig.RollingResistance + (forceOrig.Gravity > 0 ? forceOrig.Gravity : 0);
            var percentSaving = reduceRatio * (forceOrig.Drag / totalOpposingForce) * 100;

            return (powerSaving, percentSaving);
        }
    }
}
