using System;
using UnityEngine;

namespace PeldaRia.UI.Animations
{
    /// <summary>
    /// A rotation turning from one value to another; the target may move while it runs.
    /// GetValue returns a Quaternion.
    /// </summary>
    public class QuaternionAnimation : ValueAnimation
    {
        private readonly Quaternion from;

        private Quaternion to;

        public QuaternionAnimation(Quaternion from, Quaternion to, float duration)
            : base(duration, null)
        {
            this.from = from;
            this.to = to;
        }

        public void UpdateTargetValue(Quaternion target)
        {
            to = target;
        }

        public object GetValue()
        {
            // Normalized linear blend along the shorter way round.
            float t = Progress;
            float sign = from.x * to.x + from.y * to.y + from.z * to.z + from.w * to.w < 0f ? -1f : 1f;
            float x = from.x + (sign * to.x - from.x) * t;
            float y = from.y + (sign * to.y - from.y) * t;
            float z = from.z + (sign * to.z - from.z) * t;
            float w = from.w + (sign * to.w - from.w) * t;
            float length = (float)Math.Sqrt(x * x + y * y + z * z + w * w);
            return length > 0f ? new Quaternion(x / length, y / length, z / length, w / length) : to;
        }
    }
}
