using System;
using UnityEngine;

namespace PeldaRia.Maths
{
    /// <summary>
    /// Serializable copy of a Vector3, as stored in AR data files.
    /// </summary>
    [Serializable]
    public struct VectorData
    {
        public float x;
        public float y;
        public float z;

        public VectorData(Vector3 vector)
        {
            x = vector.x;
            y = vector.y;
            z = vector.z;
        }

        public Vector3 ToUnityVector()
        {
            return new Vector3(x, y, z);
        }
    }
}
