using UnityEngine;

namespace PeldaRia.AR
{
    /// <summary>
    /// Reads the placement out of a rigid transform matrix (rotation and translation, no scale),
    /// such as a panorama's offset from the camera of its frame.
    /// </summary>
    public static class Matrix4x4Extensions
    {
        /// <summary>
        /// The translation column.
        /// </summary>
        public static Vector3 ExtractPosition(this Matrix4x4 matrix)
        {
            return new Vector3(matrix.m03, matrix.m13, matrix.m23);
        }

        /// <summary>
        /// The rotation, from the matrix's forward (third) and up (second) columns.
        /// </summary>
        public static Quaternion ExtractRotation(this Matrix4x4 matrix)
        {
            var forward = new Vector3(matrix.m02, matrix.m12, matrix.m22);
            var upwards = new Vector3(matrix.m01, matrix.m11, matrix.m21);
            return Quaternion.LookRotation(forward, upwards);
        }
    }
}
