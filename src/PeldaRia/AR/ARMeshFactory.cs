/*
 * Builds a flat ribbon mesh that follows one segment of an AR route and wraps it in a new
 * GameObject with a filter, renderer and collider. CreateTrajectory asks the route for the
 * segment's frame range. For each frame it calls CreateVertices to get a left and right edge point
 * at ground level. It drops any pair that IsValidVertex rejects, then joins each pair to the
 * previous kept pair with two triangles.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace PeldaRia.AR
{
    public static class ARMeshFactory
    {
        /// <summary>
        /// A vertex is rejected if any coordinate is NaN or infinite, so frames that produce such
        /// points are left out of the strip instead of entering the mesh.
        /// </summary>
        private static bool IsValidVertex(Vector3 v)
        {
            if (float.IsNaN(v.x) || float.IsInfinity(v.x))
                return false;

            if (float.IsNaN(v.y) || float.IsInfinity(v.y))
                return false;

            if (float.IsNaN(v.z) || float.IsInfinity(v.z))
                return false;

            return true;
        }

        public static GameObject CreateTrajectory(ARRoute route, int segment, float lOffset, float rOffset, float margin = float.NaN)
        {
            int startFrame, endFrame;
            route.GetSlamSegmentRange(segment, out startFrame, out endFrame);

            // Frames 10 to 14 give 5 frames, so 10 points and (5 - 1) * 6 = 24 triangle indices.
            var frameDifference = (endFrame - startFrame) + 1; // Including end frame

            // Both arrays are sized for the case where every frame is valid; skipped frames leave
            // zeroed entries at the end of each array.
            var triangles = new int[(frameDifference - 1) * 6];
            var points = new Vector3[frameDifference * 2];

            Vector3 left, right;
            // The start frame is stored only when valid; otherwise the first valid pair starts the
            // strip.
            CreateVertices(startFrame, route, lOffset, rOffset, out left, out right, margin);
            var startValid = IsValidVertex(left) && IsValidVertex(right);
            if (startValid)
            {
                points[0] = left;
                points[1] = right;
            }

            // validPointIndex is the count of points written so far and is always even, since
            // points are stored as left/right pairs.
            var validPointIndex = startValid ? 2 : 0;
            var triIndex = 0;
            for (var i = startFrame + 1; i <= endFrame; i++)
            {
                CreateVertices(i, route, lOffset, rOffset, out left, out right, margin);

                if (!IsValidVertex(left) || !IsValidVertex(right))
                    continue;

                points[validPointIndex++] = left;
                points[validPointIndex++] = right;

                // A quad needs the previous pair and this one, so nothing is emitted until four
                // points exist.
                if (validPointIndex < 4)
                    continue;

                // With n = validPointIndex, n-4/n-3 are the previous left/right and n-2/n-1 the
                // current ones; for n = 4 this writes triangles (1,0,3) and (0,2,3).
                triangles[triIndex++] = validPointIndex - 3;
                triangles[triIndex++] = validPointIndex - 4;
                triangles[triIndex++] = validPointIndex - 1;
                triangles[triIndex++] = validPointIndex - 4;
                triangles[triIndex++] = validPointIndex - 2;
                triangles[triIndex++] = validPointIndex - 1;
            }

            // 32-bit indices let a long segment exceed the 65535-vertex limit of 16-bit indices.
            var mesh = new Mesh
            {
                indexFormat = IndexFormat.UInt32,
                vertices = points
            };

            mesh.SetIndices(triangles, MeshTopology.Triangles, 0);

            var gameObject = new GameObject(string.Format("Segment {0}", segment),
                typeof(MeshFilter),
                typeof(MeshRenderer),
                typeof(MeshCollider));

            gameObject.GetComponent<MeshFilter>().sharedMesh = mesh;
            // The collider gets the same mesh instance as the filter, so hits match the drawn
            // strip.
            gameObject.GetComponent<MeshCollider>().sharedMesh = gameObject.GetComponent<MeshFilter>().sharedMesh;

            return gameObject;
        }

        private static void CreateVertices(int frame, ARRoute route, float lOffset, float rOffset, out Vector3 left, out Vector3 right, float margin = float.NaN)
        {
            var rotation = route.GetTrajectoryOrientationAt(frame);
            // Moves from the camera down along the trajectory's up axis by CameraHeight to reach
            // the ground point below it.
            var position = route.GetCameraPositionAt(frame) - rotation*Vector3.up*route.CameraHeight;

            // An offset of exactly 0 means "use the route's per-frame side offset"; the margin is
            // always added on top, taken from RouteMargin when the argument is NaN.
            if (lOffset == 0f)
                lOffset = route.GetLeftSideOffset(frame);
            // The NaN default is detected with float.IsNaN because a NaN never compares equal to
            // anything, itself included.
            if (float.IsNaN(margin))
                lOffset += route.RouteMargin;
            else
                lOffset += margin;

            // Left edge lies along the trajectory's local left axis; right edge uses the same axis
            // negated.
            left = position + rotation*Vector3.left*lOffset;

            if (rOffset == 0f)
                rOffset = route.GetRightSideOffset(frame);

            if (float.IsNaN(margin))
                rOffset += route.RouteMargin;
            else
                rOffset += margin;

            right = position - rotation*Vector3.left*rOffset;

            // Both edge points are forced to the ground point's height, so the ribbon stays level
            // across its width even when the trajectory is rolled.
            left.y = right.y = position.y;
        }
    }
}
