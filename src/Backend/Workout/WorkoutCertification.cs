/*
 * Ranks workout certification from New (zero) up to Premium (four).
 */
using UnityEngine;

namespace Sydenor.Backend.Workout {
    public enum WorkoutCertification {
        New,
        Poor,
        Verified,
        Certified,
        Premium
    }
}
