using System;
using PeldaRia.Maths;
using UnityEngine;

namespace PeldaRia.AR
{
    /// <summary>
    /// The camera track of a route video, read from ARRouteData, sampled at fractional frames by
    /// interpolating between the neighbouring frames. Frames outside the track are clamped to its
    /// first or last frame.
    /// </summary>
    public class ARRoute
    {
        /// <summary>
        /// Half the window, in frames, of the moving average that smooths camera positions.
        /// </summary>
        private const int FilterHalfWindow = 15;

        private static readonly Quaternion DefaultLightDirection = Quaternion.Euler(50f, -30f, 0f);
        private static readonly Quaternion RearTurn = Quaternion.Euler(0f, 180f, 0f);

        private readonly Vector3[] filteredPositions;
        private readonly Quaternion[] trajectoryOrientations;
        private readonly float[] curvatures;
        private readonly double[] distances;
        private readonly float[] visibility;
        private readonly float[] leftSideOffsets;
        private readonly float[] rightSideOffsets;
        private readonly int[] segmentStarts;
        private readonly Quaternion[] lightDirections;
        private readonly float[] shadowIntensities;

        public ARRoute(ARRouteData data)
        {
            CameraPositions = ToPositions(data.CameraPositions);
            CameraRotations = ToRotations(data.CameraRotations);
            CameraRotationsRear = ToRotations(data.CameraRotationsRear);
            SphericalHarmonics = data.SphericalHarmonics;
            CameraHeight = data.CameraHeight;
            RiderScale = data.RiderScale;
            RouteMargin = data.RouteMargin;
            LeftHanded = data.LeftHanded;
            VideoFrameOffset = data.VideoFrameOffset;

            visibility = data.Visibility;
            leftSideOffsets = data.LeftSideOffsets;
            rightSideOffsets = data.RightSideOffsets;
            lightDirections = ToRotations(data.LightDirections);
            shadowIntensities = data.ShadowIntensities;
            segmentStarts = CameraPositions.Length == 0
                ? new int[0]
                : data.SlamSegments != null && data.SlamSegments.Length > 0 ? data.SlamSegments : new[] { 0 };

            filteredPositions = FilterPositions(CameraPositions);
            distances = MeasureDistances(CameraPositions);
            trajectoryOrientations = GetOrientations(filteredPositions, CameraRotations);
            curvatures = GetCurvatures(filteredPositions);
        }

        public Vector3[] CameraPositions { get; }

        public Quaternion[] CameraRotations { get; }

        /// <summary>
        /// Null unless the route is a 360 route.
        /// </summary>
        public Quaternion[] CameraRotationsRear { get; }

        public float[][] SphericalHarmonics { get; }

        /// <summary>
        /// Height of the camera above the road.
        /// </summary>
        public float CameraHeight { get; }

        public float RiderScale { get; }

        public float RouteMargin { get; }

        /// <summary>
        /// True where traffic keeps to the left, so riders ride on the left side of the road.
        /// </summary>
        public bool LeftHanded { get; }

        /// <summary>
        /// Video frame of route frame 0; a video frame minus this offset is a route frame.
        /// </summary>
        public int VideoFrameOffset { get; set; }

        private int LastFrame => CameraPositions.Length - 1;

        public Vector3 GetCameraPosition(float frame)
        {
            return Sample(CameraPositions, frame);
        }

        public Vector3 GetCameraPositionAt(int frame)
        {
            return CameraPositions.Length == 0 ? Vector3.zero : CameraPositions[ClampFrame(frame, CameraPositions.Length)];
        }

        /// <summary>
        /// The camera position smoothed over about a second of video, free of the shake of the
        /// camera.
        /// </summary>
        public Vector3 GetFilteredCameraPosition(float frame)
        {
            return Sample(filteredPositions, frame);
        }

        public Quaternion GetCameraRotation(float frame)
        {
            return Sample(CameraRotations, frame);
        }

        /// <summary>
        /// A route without rear rotations looks back by turning the front camera around.
        /// </summary>
        public Quaternion GetCameraRotationRear(float frame)
        {
            if (CameraRotationsRear == null || CameraRotationsRear.Length == 0)
            {
                return GetCameraRotation(frame) * RearTurn;
            }

            return Sample(CameraRotationsRear, frame);
        }

        /// <summary>
        /// Direction of travel along the smoothed track, level with the ground.
        /// </summary>
        public Quaternion GetTrajectoryOrientation(float frame)
        {
            return Sample(trajectoryOrientations, frame);
        }

        public Quaternion GetTrajectoryOrientationAt(int frame)
        {
            return trajectoryOrientations.Length == 0 ? Quaternion.identity : trajectoryOrientations[ClampFrame(frame, trajectoryOrientations.Length)];
        }

        /// <summary>
        /// Change of heading per meter (1 / turn radius); positive in a right turn.
        /// </summary>
        public float GetTrajectoryCurvature(float frame)
        {
            return Sample(curvatures, frame);
        }

        /// <summary>
        /// Frames ahead visible from this frame; 0 when the data does not say.
        /// </summary>
        public float GetVisibility(float frame)
        {
            return Sample(visibility, frame);
        }

        public float GetLeftSideOffset(float frame)
        {
            return Sample(leftSideOffsets, frame);
        }

        public float GetRightSideOffset(float frame)
        {
            return Sample(rightSideOffsets, frame);
        }

        public Quaternion GetLightDirection(float frame)
        {
            return lightDirections == null || lightDirections.Length == 0 ? DefaultLightDirection : Sample(lightDirections, frame);
        }

        public float GetShadowIntensity(float frame)
        {
            return shadowIntensities == null || shadowIntensities.Length == 0 ? 1f : Sample(shadowIntensities, frame);
        }

        /// <summary>
        /// Length of the camera track from frame 0 to this frame.
        /// </summary>
        public double GetDistanceForFrame(float frame)
        {
            if (distances.Length == 0)
            {
                return 0;
            }

            frame = Mathf.Clamp(frame, 0, LastFrame);
            int index = (int) frame;
            int next = Math.Min(index + 1, LastFrame);
            return distances[index] + (distances[next] - distances[index]) * (frame - index);
        }

        public float GetFrameAtDistance(double distance)
        {
            if (distances.Length == 0 || distance <= 0)
            {
                return 0;
            }

            if (distance >= distances[LastFrame])
            {
                return LastFrame;
            }

            int index = Array.BinarySearch(distances, distance);
            if (index >= 0)
            {
                return index;
            }

            // The frame just before the distance, then the fraction of the way to the next one.
            int next = ~index;
            int previous = next - 1;
            double span = distances[next] - distances[previous];
            return previous + (span > 0 ? (float) ((distance - distances[previous]) / span) : 0f);
        }

        public void GetSlamSegmentRange(int segment, out int startFrame, out int endFrame)
        {
            if (segmentStarts.Length == 0)
            {
                startFrame = 0;
                endFrame = 0;
                return;
            }

            segment = Mathf.Clamp(segment, 0, segmentStarts.Length - 1);
            startFrame = ClampFrame(segmentStarts[segment], CameraPositions.Length);
            endFrame = segment + 1 < segmentStarts.Length ? ClampFrame(segmentStarts[segment + 1], CameraPositions.Length) : LastFrame;
        }

        /// <summary>
        /// The segments from the one holding the frame to the one holding the farthest visible
        /// frame; defaultVisibility is used where the data gives no visibility. With no track,
        /// lastSegment is below firstSegment.
        /// </summary>
        public void GetVisibleSlamSegments(int frame, out int firstSegment, out int lastSegment, float defaultVisibility)
        {
            if (segmentStarts.Length == 0)
            {
                firstSegment = 0;
                lastSegment = -1;
                return;
            }

            float visibleFrames = GetVisibility(frame);
            if (visibleFrames <= 0f)
            {
                visibleFrames = defaultVisibility;
            }

            firstSegment = GetSegment(frame);
            lastSegment = GetSegment(frame + Mathf.CeilToInt(Mathf.Max(0f, visibleFrames)));
        }

        private int GetSegment(int frame)
        {
            int index = Array.BinarySearch(segmentStarts, frame);
            if (index < 0)
            {
                index = ~index - 1;
            }

            return Mathf.Clamp(index, 0, segmentStarts.Length - 1);
        }

        private static int ClampFrame(int frame, int length)
        {
            return Math.Max(0, Math.Min(frame, length - 1));
        }

        private static float Sample(float[] values, float frame)
        {
            if (values == null || values.Length == 0)
            {
                return 0f;
            }

            GetNeighbours(values.Length, frame, out int index, out int next, out float t);
            return Mathf.Lerp(values[index], values[next], t);
        }

        private static Vector3 Sample(Vector3[] values, float frame)
        {
            if (values == null || values.Length == 0)
            {
                return Vector3.zero;
            }

            GetNeighbours(values.Length, frame, out int index, out int next, out float t);
            return Vector3.Lerp(values[index], values[next], t);
        }

        private static Quaternion Sample(Quaternion[] values, float frame)
        {
            GetNeighbours(values.Length, frame, out int index, out int next, out float t);
            return Nlerp(values[index], values[next], t);
        }

        private static void GetNeighbours(int length, float frame, out int index, out int next, out float t)
        {
            if (float.IsNaN(frame))
            {
                frame = 0f;
            }

            frame = Mathf.Clamp(frame, 0f, length - 1);
            index = (int) frame;
            next = Math.Min(index + 1, length - 1);
            t = frame - index;
        }

        /// <summary>
        /// Normalized linear blend of two rotations along the shorter way; close enough to a
        /// spherical blend between neighbouring frames.
        /// </summary>
        private static Quaternion Nlerp(Quaternion a, Quaternion b, float t)
        {
            float dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
            float sign = dot < 0f ? -1f : 1f;
            var q = new Quaternion(
                a.x + (sign * b.x - a.x) * t,
                a.y + (sign * b.y - a.y) * t,
                a.z + (sign * b.z - a.z) * t,
                a.w + (sign * b.w - a.w) * t);
            float length = (float) Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return length > 0f ? new Quaternion(q.x / length, q.y / length, q.z / length, q.w / length) : a;
        }

        private static Vector3[] ToPositions(VectorData[] data)
        {
            if (data == null)
            {
                return null;
            }

            var result = new Vector3[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                result[i] = data[i].ToUnityVector();
            }

            return result;
        }

        private static Quaternion[] ToRotations(VectorData[] data)
        {
            if (data == null)
            {
                return null;
            }

            var result = new Quaternion[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                result[i] = Quaternion.Euler(data[i].ToUnityVector());
            }

            return result;
        }

        private static Vector3[] FilterPositions(Vector3[] positions)
        {
            var result = new Vector3[positions.Length];
            for (int i = 0; i < positions.Length; i++)
            {
                // The window stays centred, narrowing towards the ends of the track.
                int half = Math.Min(FilterHalfWindow, Math.Min(i, positions.Length - 1 - i));
                int from = i - half;
                int to = i + half;
                Vector3 sum = Vector3.zero;
                for (int j = from; j <= to; j++)
                {
                    sum += positions[j];
                }

                result[i] = sum / (to - from + 1);
            }

            return result;
        }

        private static double[] MeasureDistances(Vector3[] positions)
        {
            var result = new double[positions.Length];
            for (int i = 1; i < positions.Length; i++)
            {
                result[i] = result[i - 1] + Vector3.Distance(positions[i - 1], positions[i]);
            }

            return result;
        }

        /// <summary>
        /// Each frame looks along the level direction to the next frame (the last frame keeps the
        /// one before). Where the camera stands still, the previous direction is kept, and frames
        /// before the first move take the first direction; a track that never moves keeps the
        /// camera's own heading.
        /// </summary>
        private static Quaternion[] GetOrientations(Vector3[] positions, Quaternion[] cameraRotations)
        {
            var result = new Quaternion[positions.Length];
            Quaternion current = cameraRotations.Length > 0 ? Quaternion.Euler(0f, cameraRotations[0].eulerAngles.y, 0f) : Quaternion.identity;
            int firstMove = -1;
            for (int i = 0; i < positions.Length; i++)
            {
                int from = i < positions.Length - 1 ? i : i - 1;
                if (from >= 0)
                {
                    Vector3 direction = positions[from + 1] - positions[from];
                    direction.y = 0f;
                    if (direction.magnitude > 1e-4f)
                    {
                        current = Quaternion.LookRotation(direction, Vector3.up);
                        if (firstMove < 0)
                        {
                            firstMove = i;
                        }
                    }
                }

                result[i] = current;
            }

            for (int i = 0; i < firstMove; i++)
            {
                result[i] = result[firstMove];
            }

            return result;
        }

        private static float[] GetCurvatures(Vector3[] positions)
        {
            var result = new float[positions.Length];
            for (int i = 1; i < positions.Length - 1; i++)
            {
                double headingIn = Heading(positions[i] - positions[i - 1]);
                double headingOut = Heading(positions[i + 1] - positions[i]);
                double length = (Vector3.Distance(positions[i - 1], positions[i]) + Vector3.Distance(positions[i], positions[i + 1])) / 2;
                if (double.IsNaN(headingIn) || double.IsNaN(headingOut) || length <= 1e-4)
                {
                    continue;
                }

                double turn = headingOut - headingIn;
                // Wrapped to -pi..pi, so a turn across north is not a full circle.
                turn = Math.IEEERemainder(turn, 2 * Math.PI);
                result[i] = (float) (turn / length);
            }

            return result;
        }

        /// <summary>
        /// Heading on the ground in radians, clockwise from +z; NaN for no movement.
        /// </summary>
        private static double Heading(Vector3 step)
        {
            if (step.x * step.x + step.z * step.z < 1e-8f)
            {
                return double.NaN;
            }

            return Math.Atan2(step.x, step.z);
        }
    }
}
