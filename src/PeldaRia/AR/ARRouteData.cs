using System;
using PeldaRia.Maths;

namespace PeldaRia.AR
{
    /// <summary>
    /// Camera track of a route video as stored in AR data files: one entry per video frame in each
    /// per-frame array. Rotations are Euler angles in degrees; lengths are in meters. The optional
    /// arrays (rear rotations, visibility, side offsets, light, spherical harmonics) may be absent.
    /// </summary>
    [Serializable]
    public class ARRouteData
    {
        public VectorData[] CameraPositions;
        public VectorData[] CameraRotations;
        /// <summary>
        /// Present only on 360 routes, one per front rotation.
        /// </summary>
        public VectorData[] CameraRotationsRear;
        /// <summary>
        /// How many frames ahead are visible from each frame; 0 means the viewer's default.
        /// </summary>
        public float[] Visibility;
        public float[] LeftSideOffsets;
        public float[] RightSideOffsets;
        /// <summary>
        /// First frame of each trajectory segment, ascending; a segment ends on the first frame of
        /// the next one, the last on the last frame.
        /// </summary>
        public int[] SlamSegments;
        public VectorData[] LightDirections;
        public float[] ShadowIntensities;
        /// <summary>
        /// Ambient light of each frame as spherical harmonics coefficients (9 per colour channel).
        /// </summary>
        public float[][] SphericalHarmonics;
        public float CameraHeight;
        public float RiderScale;
        public float RouteMargin;
        public bool LeftHanded;
        public int VideoFrameOffset;
    }
}
