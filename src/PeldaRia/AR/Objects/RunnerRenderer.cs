/*
 * Drives an animated runner. It loads shoes, jersey, hair and body models, then each frame sends
 * speed and cadence to the animator, with speed at zero while paused. When no cadence is supplied,
 * one is derived from speed through a four-point spline shared by all runners. Entering pause
 * fires the Pause trigger.
 */
using PeldaRia.AR.Characters;
using PeldaRia.Maths.Spline;
using UnityEngine;

namespace PeldaRia.AR.Objects
{
    public class RunnerRenderer : BaseRenderer
    {
        protected struct AnimatorHash
        {
            public static readonly int Speed = Animator.StringToHash("Speed");
            public static readonly int Cadence = Animator.StringToHash("Cadence");
            public static readonly int Pause = Animator.StringToHash("Pause");
        }

        /// <summary>
        /// Static, so each runner's Awake rebuilds it and all instances read the most recently
        /// built one.
        /// </summary>
        private static LinearSpline cadenceForSpeedCurve;

        public float Cadence { get; set; }

        protected override void Awake()
        {
            base.Awake();

            cadenceForSpeedCurve = new LinearSpline();
            // Knots map speeds 1, 2, 4 and 7 to 80, 180, 225 and 300.
            cadenceForSpeedCurve.AddPoint(1.0, 80.0);
            cadenceForSpeedCurve.AddPoint(2.0, 180.0);
            cadenceForSpeedCurve.AddPoint(4.0, 225.0);
            cadenceForSpeedCurve.AddPoint(7.0, 300.0);
        }

        protected override void SetupModels()
        {
            avatarSetup.SetupModels(ARModelLoader.GetResourceModel(GetBoots()), CharacterPartData.PartType.Shoes);
            avatarSetup.SetupModels(ARModelLoader.GetResourceModel(GetJersey()), CharacterPartData.PartType.Jersey);
            avatarSetup.SetupModels(ARModelLoader.GetResourceModel(GetHair()), CharacterPartData.PartType.Hair);
            avatarSetup.SetupModels(ARModelLoader.GetResourceModel(GetBody()), CharacterPartData.PartType.Body);
        }

        protected override void Update()
        {
            base.Update();

            float speed = Paused ? 0f : Speed;
            animator.SetFloat(AnimatorHash.Speed, speed);

            // A positive Cadence is passed through unchanged; otherwise the spline value is
            // divided by 240, e.g. speed 4 gives 225/240 = 0.9375.
            float cadence = Cadence > 0 ? Cadence : GetAnimatorCadenceForSpeed(speed);
            animator.SetFloat(AnimatorHash.Cadence, cadence);
        }

        /// <summary>
        /// Only entering pause fires a trigger; after leaving pause, Update sends the nonzero speed
        /// again.
        /// </summary>
        protected override void OnPause(bool paused)
        {
            base.OnPause(paused);

            if (paused)
            {
                animator.SetTrigger(AnimatorHash.Pause);
            }
        }

        private float GetAnimatorCadenceForSpeed(float speed)
        {
            return (float)cadenceForSpeedCurve.Y(speed) / 240;
        }

        private string GetBoots()
        {
            return ARModelLoader.GetBootsRunning(Male);
        }

        private string GetJersey()
        {
            return ARModelLoader.GetDefaultJerseyRunning(Male);
        }

        private string GetBody()
        {
            return ARModelLoader.GetDefaultBodyRunning(Male);
        }

        private string GetHair()
        {
            return ARModelLoader.GetDefaultHairRunning(Male);
        }
    }
}
