using UnityEngine;

namespace PeldaRia.AR
{
	public class ARLaneObject : ARObject
	{
		#region Public Variables

		public int StartPosition { get; set; }
		public bool IsAtFinish { get; set; }
		public float Lane { get; set; }

		/// <summary>
		/// Distance along the route that was measured before rider started changing its starting order.
		/// </summary>
		public float RouteDistance { get; set; }

		/// <summary>
		/// Lane offset that is necessary to correct to compensate changing the start order.
		/// </summary>
		public float BaseOffset { get; set; }

		/// <summary>
		/// Amount of change in lanes per second.
		/// </summary>
		public float DeltaLane { get; set; }

		/// <summary>
		/// Width of lane in units.
		/// </summary>
		public float LaneWidth { get; set; }

		/// <summary>
		/// Speed in KmH
		/// </summary>
		public float Speed { get; set; }

		/// <summary>
		/// Visual offset to lean animated riders in curves.
		/// </summary>
		public Vector3 Lean;

		/// <summary>
		/// Parameter that defines rider curving based on DeltaLane and Speed.
		/// </summary>
		public float Curvature { get; set; }

		/// <summary>
		/// Additional orientation for lane changing between two lanes basedon DeltaLane and Speed.
		/// </summary>
		public float LaneChangingDirection { get; set; }

		/// <summary>
		/// Additional lane offset for camera avoidance in first person view.
		/// </summary>
		public float LaneCamera { get; set; }

		/// <summary>
		/// Placeholder field for distance to the corresponding lap. For sorting purposes.
		/// </summary>
		public float DistanceSort { get; set; }

		/// <summary>
		/// Correction factor to compensate video stream delay.
		/// </summary>
		public float FrameIndexDistanceCorrection { get; set; }

		#endregion

		#region Overrided Functions

		/// <summary>
		/// Leaves RouteDistance, BaseOffset, Speed and Lean unchanged.
		/// </summary>
		public void ResetCollisionDetectionParameters()
		{
			StartPosition = 0;
			Lane = 0;
			DeltaLane = 0;
			LaneWidth = 0;
			LaneCamera = 0;
			DistanceSort = 0;
			Curvature = 0;
			LaneChangingDirection = 0;
		}

		public override void UpdateTransform()
		{
			// Subtracting the correction samples an earlier camera frame to match the delayed
			// video.
			var rotation = GetCameraRotation(frame - FrameIndexDistanceCorrection);
			var cameraPosition = GetFilteredCameraPosition(frame - FrameIndexDistanceCorrection);
			var sidesDirection = route.LeftHanded ? -1 : 1;
			// The lateral offset is lane index times width, including the camera-avoidance lanes,
			// minus the route-edge base offset, mirrored on left-handed routes. For example, with
			// width 0.7, lane 2 and offset 1 the result is 0.7*2-1=0.4.
			var worldOffset = Vector3.left * sidesDirection * (LaneWidth * (Lane + LaneCamera) - BaseOffset);
			transform.position = cameraPosition + rotation * (worldOffset + PositionOffset);
			transform.rotation = rotation * Quaternion.Euler(RotationOffset) * Quaternion.Euler(Lean);
			transform.localScale = Scale;
		}

		#endregion
	}
}
