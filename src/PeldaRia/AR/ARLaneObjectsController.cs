/*
 * Places lane-following riders beside one another each frame. Riders near the camera's route
 * distance are collected, sorted by lane and distance, and each is given the lowest lane that
 * clears the riders placed before it. Lane changes are rate-limited, and overtaking curvature and
 * heading are then derived from them. Base lateral offsets come from the route edge plus a
 * start-grid jitter that fades out. A final pass pushes riders close to the camera sideways out of
 * its view. Near the start, riders are spread into grid rows by start position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.Maths;
using UnityEngine;

namespace PeldaRia.AR
{
	public abstract class ARLaneObjectsController : ARObjectsController
	{
		#region Public Variables

		/// <summary>
		/// Riders are keyed by an int id. The camera-avoidance code compares StartPosition with
		/// FollowedRiderId.
		/// </summary>
		protected readonly Dictionary<int, ARLaneObject> riderObjects = new Dictionary<int, ARLaneObject>();
		public bool AllowStartOrder { get; set; } = true;

		/// <summary>
		/// Threshold for laterel corrections of the riders, when the model is passing other models.
		/// </summary>
		public float OvertakingThreshold { get; set; } = 5;

		protected float StartRegionRouteWidth { get; private set; }
		protected int RiderCountInStartRow { get; private set; }
		public bool NearViewMode { get; set; } = false;
		public int FollowedRiderId { get; set; }

		public IReadOnlyDictionary<int, ARLaneObject> ArRiders => riderObjects;

		#endregion

		#region Protected Constants

		protected const float LaneWidth = 0.7f;
		protected const float StartRegionDistance = 200;

		#endregion

		#region Private Constants

		private const float StartRowsGap = 2.2f;
		private const float StartRowsRandomDistance = 0.4f;
		private const float StartRowsRandomWidth = 0.15f;
		private const float MinCollisionDistance = 1.33f;

		#endregion

		#region Private Variables

		/// <summary>
		/// Cleared and refilled on each update. After sorting, its order decides which riders
		/// GetLane treats as already placed.
		/// </summary>
		private readonly List<ARLaneObject> collisionList = new List<ARLaneObject>();

		#endregion

		#region MonoBehaviour Functions

		protected virtual void Start()
		{
			// The start width is sampled once, at frame 100 of the route.
			const float frame = 100;
			StartRegionRouteWidth = GetRouteLeftOffset(frame) + GetRouteRightOffset(frame);
			// Example: a width of 5 units gives 5 / 0.7 = 7.14, rounded up to 8 riders per row.
			// The count is at least 1 even for zero width.
			RiderCountInStartRow = Mathf.Max(1, Mathf.CeilToInt(StartRegionRouteWidth / LaneWidth));
		}

		#endregion

		#region Overrided Functions

		/// <summary>
		/// Collision detection is skipped until both a route and video sync exist.
		/// </summary>
		protected override void UpdateObjects(float videoFrame, float visibilityRear, float visibilityFront)
		{
			base.UpdateObjects(videoFrame, visibilityRear, visibilityFront);
			if (Route == null || videoSync == null)
				return;

			DetectRidersCollisions(CameraDistance);
		}

		#endregion

		#region Private Functions

		private void DetectRidersCollisions(float cameraDistance)
		{
			// Only riders within MaxDistanceVisibilityModels of the camera take part.
			var minModelDistance = cameraDistance - ARObject.MaxDistanceVisibilityModels;
			var maxModelDistance = cameraDistance + ARObject.MaxDistanceVisibilityModels;

			collisionList.Clear();
			foreach (var riderObject in riderObjects.Values)
			{
				if (!riderObject.gameObject.activeSelf || riderObject.IsAtFinish)
					continue;

				if (riderObject.Distance >= minModelDistance && riderObject.Distance <= maxModelDistance)
				{
					collisionList.Add(riderObject);
					riderObject.DistanceSort = riderObject.Distance;
				}
				else if (IsMultilap)
				{
					// On multi-lap routes, a rider one lap ahead of or behind the window is
					// shifted by lapLength so it can still collide. DistanceSort keeps the shifted
					// value.
					if (riderObject.Distance + lapLength >= minModelDistance &&
					    riderObject.Distance + lapLength <= maxModelDistance)
					{
						collisionList.Add(riderObject);
						riderObject.DistanceSort = riderObject.Distance + (float)lapLength;
					}
					else if (riderObject.Distance - lapLength >= minModelDistance &&
					         riderObject.Distance - lapLength <= maxModelDistance)
					{
						collisionList.Add(riderObject);
						riderObject.DistanceSort = riderObject.Distance - (float)lapLength;
					}
				}
			}

			foreach (var riderObject in collisionList)
			{
				// Riders still within the first 200 units of route have their Distance replaced by
				// their start-grid position.
				if (riderObject.RouteDistance < StartRegionDistance)
				{
					riderObject.Distance =
						GetModelRouteDistance(riderObject.StartPosition, riderObject.RouteDistance);
					riderObject.DistanceSort = riderObject.Distance;
				}
			}

			// Sorted by lane ascending, then by distance descending within a lane. This matches
			// the early exit in GetLane.
			collisionList.Sort((r1, r2) =>
			{
				var result = r1.Lane.CompareTo(r2.Lane);
				if (result == 0)
					result = r2.DistanceSort.CompareTo(r1.DistanceSort);
				return result;
			});

			var deltaTime = Time.deltaTime;
			for (var i = 0; i < collisionList.Count; ++i)
			{
				var laneModel = collisionList[i];
				var prevLane = laneModel.Lane;
				// Passing i limits the overlap check to riders earlier in the sorted list, which
				// already have their lane for this frame.
				var newLane = GetLane(laneModel.RouteDistance, laneModel.DistanceSort, i);
				// A LaneWidth of zero, as after ResetCollisionDetectionParameters, skips the rate
				// limit so the first lane is taken at once.
				if (laneModel.LaneWidth != 0)
				{
					// The step grows with the log of speed. At speed 30, log base 1.1 of 35 is
					// about 37.3, so maxDelta is about 0.75 × deltaTime lanes. Moves toward higher
					// lanes may be 1.5 times larger.
					var maxDelta = 0.02f * deltaTime * Mathf.Log(laneModel.Speed + 5, 1.1f);
					newLane = Mathf.Clamp(newLane, prevLane - maxDelta, prevLane + maxDelta * 1.5f);
					laneModel.DeltaLane = (newLane - prevLane) / deltaTime;
				}

				laneModel.Lane = newLane;
			}

			CalculateOvertakingParameters();

			foreach (var laneModel in collisionList)
			{
				laneModel.LaneWidth = LaneWidth;
				var offset = Route.LeftHanded
					? GetRouteLeftOffset(laneModel.Frame)
					: GetRouteRightOffset(laneModel.Frame);
				var startOffset = GetStartOffset(laneModel.StartPosition).x;
				// The start jitter fades linearly to zero over the first 200 units of Distance.
				// Mathf.Lerp clamps beyond that.
				var deltaOffset = Mathf.Lerp(startOffset, 0, laneModel.Distance / StartRegionDistance);
				laneModel.BaseOffset = offset + deltaOffset;
			}

			CalculateCameraAvoidance(cameraDistance);
		}

		/// <summary>
		/// Shifts riders within 4 units of the camera, or 5.5 for non-followed riders in near view,
		/// sideways by LaneCamera lanes. Outside that region the shift decays toward zero at one
		/// lane per second. It does nothing while a panorama is selected or in the 360 version.
		/// </summary>
		private void CalculateCameraAvoidance(float cameraDistance)
		{
			if (SelectedPanorama != null || AR360Version)
				return;

			var deltaTime = Time.deltaTime;
			for (int i = 0; i < collisionList.Count; i++)
			{
				var laneModel = collisionList[i];
				var isFollowed = laneModel.StartPosition == FollowedRiderId;
				var dist = Math.Abs(laneModel.Distance - cameraDistance);
				float region = 4;
				if (NearViewMode && !isFollowed)
					region = 5.5f;
				if (dist > region)
				{
					if (laneModel.LaneCamera > 0)
					{
						laneModel.LaneCamera = Math.Max(0, laneModel.LaneCamera - deltaTime);
					}
					else if (laneModel.LaneCamera < 0)
					{
						laneModel.LaneCamera = Math.Min(0, laneModel.LaneCamera + deltaTime);
					}

					continue;
				}

				var regionProgress = VTMath.Lerp(0, 1, region, 0, dist);
				// Current lateral offset in units, before any camera shift.
				var baseLaneOffset = laneModel.Lane * laneModel.LaneWidth - laneModel.BaseOffset;
				var reserve = 0.75f;
				if (NearViewMode && !isFollowed)
				{
					baseLaneOffset += reserve / 2;
					reserve *= 1.5f;
				}

				bool mode;
				// Once a side is chosen, the rider keeps it until LaneCamera returns to zero. Only
				// then does the sign of baseLaneOffset pick the side again.
				if (laneModel.LaneCamera < 0)
					mode = true;
				else if (laneModel.LaneCamera > 0)
					mode = false;
				else mode = baseLaneOffset < 0;
				var deltaOffsetLeft = (-baseLaneOffset - regionProgress * reserve) / laneModel.LaneWidth;
				var deltaOffsetRight = (regionProgress * reserve - baseLaneOffset) / laneModel.LaneWidth;
				if (NearViewMode && isFollowed)
				{
					// In near view, the followed rider moves left by at most one lane per second.
					// The minimum with -Epsilon keeps it on the left side.
					var calc = Math.Max(deltaOffsetLeft - laneModel.LaneCamera, -deltaTime);
					laneModel.LaneCamera = Math.Min(laneModel.LaneCamera + calc, -float.Epsilon);
					continue;
				}

				if (mode)
					laneModel.LaneCamera = Math.Min(deltaOffsetLeft, -float.Epsilon);
				else
					laneModel.LaneCamera = Math.Max(deltaOffsetRight, float.Epsilon);
			}
		}

		/// <summary>
		/// Runs over all riders, not only those in collisionList. Lane change per frame is turned
		/// into a steering angle against the distance covered in that frame.
		/// </summary>
		private void CalculateOvertakingParameters()
		{
			var deltaTime = Time.deltaTime;

			foreach (var laneModel in riderObjects.Values)
			{
				var distance = laneModel.Speed * deltaTime;
				// Zero speed would divide by zero below, so curvature and lane-change heading are
				// reset instead.
				if (distance == 0)
				{
					laneModel.Curvature = 0;
					laneModel.LaneChangingDirection = 0;
					continue;
				}

				var widthChange = (Route.LeftHanded ? -1 : 1) * laneModel.DeltaLane * laneModel.LaneWidth * deltaTime;
				// A camera-avoidance shift is not shown as lean or heading.
				if (laneModel.LaneCamera != 0)
					widthChange = 0;
				var curv = 0f;
				if (distance > 0)
				{
					const float displayAmount = 0.04f;
					var angle = Mathf.Atan(widthChange / distance);
					// Curve strength depends on speed through VTMath.Lerp with the arguments 0, 3,
					// 20 and 1.
					var curveStrength = VTMath.Lerp(0, 3, 20, 1, laneModel.Speed);
					curv = displayAmount * curveStrength * angle;
				}
				UpdateRiderCurvature(laneModel, curv, deltaTime);

				var angleDegresses = -Mathf.Rad2Deg * Mathf.Atan(widthChange / distance);
				UpdateLaneChangingDirection(laneModel, angleDegresses, deltaTime);
			}
		}

		protected void UpdateRiderCurvature(ARLaneObject laneObject, float curvature, float deltaTime)
		{
			const float speed = 6;
			// Exponential smoothing. At 60 fps the value moves 6 / 60 = 10 % of the way to the
			// target each frame.
			laneObject.Curvature = Mathf.Lerp(laneObject.Curvature, curvature, speed * deltaTime);
		}

		protected void UpdateLaneChangingDirection(ARLaneObject laneObject, float angle, float deltaTime)
		{
			// Heading is slew-limited. At deltaTime 0.02 it changes by at most 0.2 degrees per
			// frame.
			const float maxChangingSpeedInDegreesInSecond = 10;
			var maxChanging = maxChangingSpeedInDegreesInSecond * deltaTime;
			laneObject.LaneChangingDirection = Mathf.Clamp(angle, laneObject.LaneChangingDirection - maxChanging,
				laneObject.LaneChangingDirection + maxChanging);
		}

		/// <summary>
		/// Returns the highest lane pushed up by overlapping riders among the first count entries.
		/// Example: one rider at lane 0 within 1 unit gives a collision parameter of 1, so the
		/// result is lane 1. A count of -1 means all riders.
		/// </summary>
		protected float GetLane(float routeDistance, float modelDistance, int count = -1)
		{
			if (count == -1)
				count = collisionList.Count;

			var threshold = GetOvertakingThreshold(routeDistance);
			const float FirstLane = 0f;
			float maxLane = FirstLane;
			for (var i = count - 1; i >= 0; --i)
			{
				var anotherLaneModel = collisionList[i];
				// The list is ascending by lane, so once a rider sits more than one lane below
				// maxLane, none further back can raise it. A collision parameter is at most 1.
				if (anotherLaneModel.Lane + 1 < maxLane)
					break; //Early exit.

				var collisionParameter = GetCollisionParameter(modelDistance, anotherLaneModel.DistanceSort, threshold);
				if (collisionParameter > 0)
					maxLane = Mathf.Max(anotherLaneModel.Lane + collisionParameter, maxLane);
			}

			return maxLane;
		}

		protected float GetOvertakingThreshold(float routeDistance)
		{
			var threshold = OvertakingThreshold;
			// Near the start the threshold rises from 1.33 to OvertakingThreshold. Example: at
			// route distance 100 with the default of 5, it is 1.33 + 3.67 × 0.5 = 3.165.
			if (AllowStartOrder && routeDistance < StartRegionDistance)
				threshold = Mathf.Lerp(MinCollisionDistance, threshold, routeDistance / StartRegionDistance);
			return threshold;
		}

		/// <summary>
		/// Cached per start position, so each rider keeps the same jitter every frame.
		/// </summary>
		private readonly Dictionary<int, Vector2> randomizedStartOffsets = new Dictionary<int, Vector2>();

		private Vector2 GetStartOffset(int atIndex)
		{
			if (randomizedStartOffsets.TryGetValue(atIndex, out var offset))
				return offset;

			var rndWidth = UnityEngine.Random.Range(-StartRowsRandomWidth, StartRowsRandomWidth);
			var randomDistance = UnityEngine.Random.Range(-StartRowsRandomDistance, StartRowsRandomDistance);
			offset = new Vector2(rndWidth, randomDistance);
			randomizedStartOffsets.Add(atIndex, offset);
			return offset;
		}

		public float GetModelRouteDistance(int startPosition, float routeDistance)
		{
			if (AllowStartOrder && routeDistance < StartRegionDistance)
			{
                // The integer division gives the row index. Example: with 8 riders per row, start
                // position 10 is in row 1, so the rider starts 2.2 + 6 = 8.2 units plus jitter
                // ahead. That lead shrinks to zero over 200 units.
                var start = (startPosition - 1) / RiderCountInStartRow * StartRowsGap + 6 +
                            GetStartOffset(startPosition).y;
				start = Mathf.Lerp(start, 0, routeDistance / StartRegionDistance);
				return routeDistance + start;
			}

			return routeDistance;
		}

		/// <summary>
		/// Gives 1 for riders less than 1 unit apart and 0 beyond maxDistance. In between, the
		/// value comes from VTMath.SmoothStep over the range 1 to maxDistance.
		/// </summary>
		protected static float GetCollisionParameter(float distSource, float distOther, float maxDistance)
		{
			var distance = distSource - distOther;
			if (distance < 0)
				distance = -distance;

			if (distance < 1)
				return 1f;
			if (distance > maxDistance)
				return 0;

			return VTMath.SmoothStep(1, 1, maxDistance, 0, distance);
		}

		/// <summary>
		/// Without a route, both side offsets are 0, so start rows hold one rider.
		/// </summary>
		private float GetRouteLeftOffset(float frame)
		{
			if (Route == null)
				return 0;

			return Route.GetLeftSideOffset(frame);
		}

		private float GetRouteRightOffset(float frame)
		{
			if (Route == null)
				return 0;

			return Route.GetRightSideOffset(frame);
		}

		#endregion
	}
}
