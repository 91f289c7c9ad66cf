using System;
using UnityEngine;

namespace PeldaRia.UI.Animations
{
    /// <summary>
    /// A float going linearly from one value to another; GetValue returns a float.
    /// </summary>
    public class FloatAnimation : ValueAnimation
    {
        private readonly float from;

        private readonly float to;

        public FloatAnimation(float from, float to, float duration, Action completed = null)
            : base(duration, completed)
        {
            this.from = from;
            this.to = to;
        }

        public object GetValue()
        {
            return Mathf.Lerp(from, to, Progress);
        }
    }
}
