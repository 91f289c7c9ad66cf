// Stand-in for the Unity engine's Slider: a Selectable holding a value between minValue and maxValue; a change of value raises onValueChanged.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        public enum Direction
        {
            LeftToRight = 0,
            RightToLeft = 1,
            BottomToTop = 2,
            TopToBottom = 3
        }

        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float current;

        public Direction direction { get; set; } = Direction.LeftToRight;

        /// <summary>
        /// Setting minValue or maxValue leaves value unchanged here, while Unity clamps value again
        /// into the new range.
        /// </summary>
        public float minValue { get; set; }

        public float maxValue { get; set; } = 1f;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public virtual float value
        {
            get => current;
            set
            {
                float clamped = Mathf.Clamp(value, Math.Min(minValue, maxValue), Math.Max(minValue, maxValue));
                if (current == clamped)
                {
                    return;
                }
                current = clamped;
                onValueChanged.Invoke(clamped);
            }
        }
    }
}
