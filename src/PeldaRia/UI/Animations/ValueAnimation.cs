using System;
using UnityEngine;

namespace PeldaRia.UI.Animations
{
    /// <summary>
    /// A value going from a start to a target over a duration of the engine's time, read with
    /// GetValue as often as the owner likes; Completed is for the owner to call when it sees
    /// IsFinished.
    /// </summary>
    public abstract class ValueAnimation
    {
        private readonly float startTime;

        private readonly float duration;

        protected ValueAnimation(float duration, Action completed)
        {
            this.duration = duration;
            Completed = completed;
            startTime = Time.time;
        }

        public Action Completed { get; set; }

        public float RemainingTime => Mathf.Max(0f, startTime + duration - Time.time);

        public bool IsFinished => RemainingTime <= 0f;

        /// <summary>
        /// The share of the duration gone, 0 to 1.
        /// </summary>
        protected float Progress => duration <= 0f ? 1f : Mathf.Clamp01((Time.time - startTime) / duration);
    }
}
