/*
 * Converts a distance along the route in meters to a video frame and back, and gives the video's
 * speed in meters a second at a distance. The constructor copies the points and pads a single
 * point to two, so FindSegment, a linear scan for the segment holding a value, always returns an
 * index i with a valid i + 1. Interpolate then maps linearly between that segment's ends, and
 * TimeToFrame turns milliseconds into frames by frameRate. Every public method returns 0 when
 * there are no points.
 */
using System.Collections.Generic;
using PeldaRia.AR;
using Sydenor.Backend.Route.Detail;

namespace Sydenor.UI.Video
{
    /// <summary>
    /// Maps route distance to video frames and back by the route's video points (distance in
    /// meters, video time in milliseconds), interpolating linearly between them.
    /// </summary>
    public class VideoSyncSource : IVideoSync
    {
        private readonly List<RouteVideoPointData> points;
        private readonly float frameRate;

        public VideoSyncSource(List<RouteVideoPointData> points, float frameRate)
        {
            // A copy, so later changes to the caller's list don't move the mapping; a null list
            // becomes an empty one.
            this.points = new List<RouteVideoPointData>(points ?? new List<RouteVideoPointData>());
            if (this.points.Count == 1)
            {
                // The padded segment has zero length, so Interpolate returns that one point's
                // value and the speed comes out 0.
                this.points.Add(this.points[0]);
            }
            this.frameRate = frameRate;
        }

        public int LastVideoFrame => points.Count == 0 ? 0 : (int)TimeToFrame(points[points.Count - 1].VideoTime);

        public float GetVideoFrameAtDistance(float distance)
        {
            if (points.Count == 0)
            {
                return 0;
            }
            int i = FindSegment(p => p.Distance, distance);
            return TimeToFrame(Interpolate(points[i].Distance, points[i + 1].Distance, points[i].VideoTime, points[i + 1].VideoTime, distance));
        }

        public float GetDistanceForVideoFrame(float frame)
        {
            if (points.Count == 0)
            {
                return 0;
            }
            // Frames back to milliseconds, the inverse of TimeToFrame: frame 90 at 30 fps is 3000
            // ms.
            double time = frame * 1000.0 / frameRate;
            int i = FindSegment(p => p.VideoTime, time);
            return (float)Interpolate(points[i].VideoTime, points[i + 1].VideoTime, points[i].Distance, points[i + 1].Distance, time);
        }

        public float GetVideoSpeedAtDistance(float distance)
        {
            if (points.Count == 0)
            {
                return 0;
            }
            // Example: points (0 m, 0 ms) and (100 m, 10000 ms) give 100 m over 10 s, so 10 m/s
            // anywhere in that segment.
            int i = FindSegment(p => p.Distance, distance);
            double seconds = (points[i + 1].VideoTime - points[i].VideoTime) / 1000.0;
            return seconds <= 0 ? 0 : (float)((points[i + 1].Distance - points[i].Distance) / seconds);
        }

        private float TimeToFrame(double milliseconds)
        {
            return (float)(milliseconds / 1000.0 * frameRate);
        }

        /// <summary>
        /// Index of the first point of the segment holding the value, clamped to the first and the
        /// last segment.
        /// </summary>
        private int FindSegment(System.Func<RouteVideoPointData, double> key, double value)
        {
            int i = 0;
            // Stops at Count - 2 so that i + 1 stays a valid index; values past either end land in
            // the first or last segment, where Interpolate clamps. Points at 0, 100 and 300 m with
            // distance 400 give i = 1.
            while (i < points.Count - 2 && key(points[i + 1]) < value)
            {
                i++;
            }
            return i;
        }

        private static double Interpolate(double x0, double x1, double y0, double y1, double x)
        {
            // The second test also catches a zero-length or reversed segment, which would
            // otherwise divide by zero.
            if (x <= x0 || x1 <= x0)
            {
                return y0;
            }
            return x >= x1 ? y1 : y0 + (y1 - y0) * (x - x0) / (x1 - x0);
        }
    }
}
