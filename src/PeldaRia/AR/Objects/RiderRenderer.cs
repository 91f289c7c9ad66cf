/*
 * Drives an animated cyclist along the route. Each frame it derives a difficulty level from power
 * and weight, feeds cadence, slope, speed, pause and difficulty into the animator, and plays a
 * scripted coast-down after the finish line. FixedUpdate spins the wheel transforms from speed,
 * and visibility changes swap between opaque and alpha shaders and set opacity. Models are picked
 * by sex and by whether the bike is a time-trial bike, which must be set through Initialize before
 * Start loads them. Cached last values for speed, pause, difficulty and visibility make most
 * animator and material writes happen only on change.
 */
using PeldaRia.AR.Characters;
using PeldaRia.Maths;
using UnityEngine;

namespace PeldaRia.AR.Objects
{
    public class RiderRenderer : BaseRenderer
   {
        /// <summary>
        /// Parameter and state IDs hashed once from names; each string must match the animator
        /// controller's spelling exactly, as written here.
        /// </summary>
        protected struct AnimatorHash
        {
            public static int speed = Animator.StringToHash("speed");
            public static int win = Animator.StringToHash("win");
            public static int cadence = Animator.StringToHash("cadence");
            public static int slope = Animator.StringToHash("slope");
            public static int rideStop = Animator.StringToHash("ride_stop");
            public static int randomizer = Animator.StringToHash("randomizer");
            public static int difficultyMode = Animator.StringToHash("difficulity_mode");
            public static int padallingChanged = Animator.StringToHash("padalling_changed");
            public static int trainingPause = Animator.StringToHash("training_pause");
            public static int trainingResume = Animator.StringToHash("training_resume");
            public static int look_left = Animator.StringToHash("LookLeft");
            public static int look_right = Animator.StringToHash("LookRight");
            public static int look_down = Animator.StringToHash("LookDown");
            public static int blockIdle = Animator.StringToHash("BlockIdle");
            public static int idleAnimSpeed = Animator.StringToHash("IdleAnimationSpeed");

            public static int LiveSegmentFinishNormal1 = Animator.StringToHash("LiveSegmentFinish_Normal_HandRelax");
            public static int LiveSegmentFinishNormal2 = Animator.StringToHash("LiveSegmentFinish_Normal_BackPocket");

            public static int LiveSegmentFinishOvercome1 = Animator.StringToHash("LiveSegmentFinish_Overcome_BothHandsAir");
            public static int LiveSegmentFinishOvercome2 = Animator.StringToHash("LiveSegmentFinish_Overcome_OneHandAir");
        }

        /// <summary>
        /// Number of one-second slots in the power ring buffer used by UpdateDiffciulityLevel.
        /// </summary>
        private const int PowerWindowSize = 10;
        private const float Circumference = 2.1309738f;
        private const double SpeedLimitForWheelRotation = 10.0;

        private const double MaxAngularSpeed = 1689.3684817282528;
        private const double MaxAnglePerFrame = 6.5;
        private const float AfterFinishRideInSec = 5f;

        public const float MaxLeanAngle = 35f;
        public const float MaxLeanAngleChange = 60f;
        /// <summary>
        /// Besides their names, MaxTurnAngle (6), MaxTurnAngleChange (10) and
        /// LeanAngleSoftStageLength (15) serve here as look delays in seconds, the fallback finish
        /// speed, the power window divisor and the hide time after the finish.
        /// </summary>
        public const float MaxTurnAngle = 6f;
        public const float MaxTurnAngleChange = 10f;
        public const float LeanAngleSoftStageLength = 15f;

        private bool lastPauseState;
        /// <summary>
        /// Starts at 1, so a first frame at speed 0 writes the animator speed and fires ride_stop.
        /// </summary>
        private float lastSpeed = 1;
        private int lastDifficultyLevel;
        /// <summary>
        /// -1 differs from any level the first frame will see, so the first Update always applies
        /// renderer and shader state.
        /// </summary>
        private float lastVisibilitylevel = -1;
        /// <summary>
        /// float.MinValue lets the first difficulty change pass the two-second throttle.
        /// </summary>
        private float lastDiffLevelChange = float.MinValue;

        private float afterFinishTime;
        private float afterFinishFrame;
        private float finishPassSpeed;
        private float afterFinishOffsetZ;

        /// <summary>
        /// Ring buffer of the last ten per-second Power samples. PowerWinSum is their running
        /// total, and powerPeakSum counts consecutive seconds above 120% of the average.
        /// </summary>
        private float[] powerWindow = new float[PowerWindowSize];
        private float lastPowerWinWrite;
        private int lastPowerWinIndex;
        private float PowerWinSum;
        private int powerPeakSum;
        private float lastPowerPeak = float.MinValue;

        private Transform wheelFront;
        private Transform wheelRear;
        private float lookTime;
        private bool lockIdleAnimations;

        public float Cadence { get; set; }
        public int DifficultyLevel { get; set; }
        public float Power { get; set; }
        public float Weight { get; set; }
        public float Slope { get; set; }
        public Texture2D HelmTexture { get; set; }
        public Texture2D BikeTexture { get; set; }
        public bool WinAnimation { get; set; }
        public bool TimeTrialBike { get; private set; }
        public GameObject BasicShadowRenderer { get; set; }

        /// <summary>
        /// The setter writes the animator only on change; OnEnable re-sends a true value after the
        /// object is enabled again.
        /// </summary>
        public bool LockIdleAnimations
        {
            get => lockIdleAnimations;
            set
            {
                if (value != lockIdleAnimations)
                {
                    animator.SetBool(AnimatorHash.blockIdle, value);
                    lockIdleAnimations = value;
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // FixedUpdate rotates both wheel transforms, so they must be assigned here before the
            // rider moves.
            avatarSetup.GetWheels(ref wheelFront, ref wheelRear);
        }

        /// <summary>
        /// Must be called before Start, since SetupModels reads Male and TimeTrialBike to choose
        /// model paths.
        /// </summary>
        public void Initialize(bool isMale, bool isTimeTrial)
        {
            Initialize(isMale);
            TimeTrialBike = isTimeTrial;
        }

        /// <summary>
        /// Re-sends cached animator state when the object is enabled again: a fresh random value,
        /// the last difficulty mode, and the pause or pedalling-change trigger depending on the
        /// last pause state, plus the idle block flag.
        /// </summary>
        private void OnEnable()
        {
            if (animator != null)
            {
                PlanNextLook();
                animator.SetFloat(AnimatorHash.randomizer, Random.value);
                animator.SetInteger(AnimatorHash.difficultyMode, lastDifficultyLevel);

                if (lastPauseState)
                {
                    animator.SetTrigger(AnimatorHash.trainingPause);
                }
                else
                {
                    animator.SetTrigger(AnimatorHash.padallingChanged);
                }
            }

            if (LockIdleAnimations)
                animator.SetBool(AnimatorHash.blockIdle, true);
        }

        protected override void Start()
        {
            base.Start();
            animator.SetFloat(AnimatorHash.randomizer, Random.value);
            animator.SetFloat(AnimatorHash.idleAnimSpeed, Random.Range(.667f, 1.333f));
            PlanNextLook();
        }

        protected override void Update()
        {
            // Runs before base.Update so DifficultyLevel is current when it is compared further
            // down.
            UpdateDiffciulityLevel();
            base.Update();

            // Cadence is forced to zero past the finish; slope is sent times 100, e.g. 0.05
            // becomes 5.
            animator.SetFloat(AnimatorHash.cadence, IsAtFinish ? 0f : Cadence);
            animator.SetFloat(AnimatorHash.slope, Slope * 100f);
            animator.SetFloat(AnimatorHash.randomizer, Random.value);

            // Local copies: the finish logic below may override speed and force paused to false
            // for this frame without touching the properties.
            float speed = Speed;
            var paused = Paused;

            if (IsAtFinish)
            {
                if (afterFinishTime < AfterFinishRideInSec)
                {
                    ManualVisibility = 1000f;

                    var speedAtD = videoSync.GetVideoSpeedAtDistance(Distance - 5f);
                    // Only on the first finish frame, before anything has accumulated: remember
                    // the entry speed, or 10 via MaxTurnAngleChange when the rider was stopped,
                    // and fire the win trigger if requested.
                    if (afterFinishFrame == 0 && afterFinishOffsetZ == 0)
                    {
                        finishPassSpeed = lastSpeed > 0f ? lastSpeed : MaxTurnAngleChange;

                        if (WinAnimation)
                        {
                            animator.SetTrigger(AnimatorHash.win);
                        }
                    }

                    paused = false;

                    afterFinishTime += Time.deltaTime;
                    afterFinishTime = System.Math.Min(AfterFinishRideInSec, afterFinishTime);

                    // Linear coast-down: with finishPassSpeed 8, speed is 4 at 2.5 s and 0 at 5 s.
                    speed = Mathf.Lerp(finishPassSpeed, 0, afterFinishTime / AfterFinishRideInSec);
                    // Advances the video frame by rider speed over the video speed 5 units before
                    // Distance; e.g. speed 4, video speed 8, a 0.02 s step and 30 fps gives 0.3
                    // frames.
                    afterFinishFrame += speed / speedAtD * Time.deltaTime * VideoPlayer.FrameRate;
                    // Clamped to the last camera position so the frame never runs past the route
                    // data.
                    frame = System.Math.Min((float)(Route.CameraPositions.Length - 1), videoSync.GetVideoFrameAtDistance(Distance) + afterFinishFrame);

                    // Once the last frame is reached, further forward motion becomes a z offset
                    // instead.
                    if (frame == (Route.CameraPositions.Length - 1))
                    {
                        afterFinishOffsetZ += speed * Time.deltaTime;
                    }
                }
                else
                {
                    // After the 5 s coast, ride_stop is triggered on each frame where the
                    // underlying Speed is still above zero.
                    if (speed > 0f)
                    {
                        animator.SetTrigger(AnimatorHash.rideStop);
                    }

                    afterFinishTime += Time.deltaTime;
                    speed = 0f;
                    // The rider stays visible until 15 s after the finish, then ManualVisibility
                    // is set to -1.
                    if (afterFinishTime > LeanAngleSoftStageLength)
                    {
                        ManualVisibility = -1f;
                    }
                    else
                    {
                        ManualVisibility = 1000f;
                    }
                }

                // Reapplied because base.Update reset PositionOffset; UpdateTransform then applies
                // the offset and scale this frame.
                PositionOffset.z = afterFinishOffsetZ;
                transform.localScale = Vector3.one * Route.RiderScale;
                UpdateTransform();
            }
            else
            {
                transform.localScale = Vector3.one * Route.RiderScale;

                if (paused)
                {
                    speed = 0f;
                }

                // Clears all finish state so a later finish starts its sequence from scratch.
                ManualVisibility = 0f;
                afterFinishTime = 0f;
                afterFinishFrame = 0f;
                afterFinishOffsetZ = 0f;
                PositionOffset.z = 0f;

                // At the planned time, schedule the next look and fire one of three look triggers
                // picked at random from 0, 1 or 2.
                if (Time.time > lookTime)
                {
                    PlanNextLook();
                    switch (Random.Range(0, 3))
                    {
                        case 0:
                            animator.SetTrigger(AnimatorHash.look_down);
                            break;
                        case 1:
                            animator.SetTrigger(AnimatorHash.look_left);
                            break;
                        case 2:
                            animator.SetTrigger(AnimatorHash.look_right);
                            break;
                        default:
                            break;
                    }
                }
            }

            // Pause edges fire one trigger each: leaving pause fires training_resume, entering it
            // fires training_pause.
            if (paused != lastPauseState)
            {
                if (lastPauseState)
                {
                    animator.SetTrigger(AnimatorHash.trainingResume);
                }
                else
                {
                    animator.SetTrigger(AnimatorHash.trainingPause);
                }

                lastPauseState = paused;
            }

            // Speed is written only on change. A drop to zero while not paused also fires
            // ride_stop; lastPauseState is already updated above, so a stop caused by pausing does
            // not fire it.
            if (lastSpeed != speed)
            {
                animator.SetFloat(AnimatorHash.speed, speed);

                if (speed == 0 && lastSpeed > 0f && !lastPauseState)
                {
                    animator.SetTrigger(AnimatorHash.rideStop);
                }

                lastSpeed = speed;
            }

            // Difficulty reaches the animator only while moving, not paused, and more than 2 s
            // after the last change, so quick swings in power don't keep retriggering pedalling
            // transitions.
            if (lastSpeed > 0f && lastDifficultyLevel != DifficultyLevel && !lastPauseState
                && System.Math.Abs(Time.time - lastDiffLevelChange) > 2f)
            {
                lastDifficultyLevel = DifficultyLevel;
                animator.SetInteger(AnimatorHash.difficultyMode, lastDifficultyLevel);
                animator.SetTrigger(AnimatorHash.padallingChanged);
                lastDiffLevelChange = Time.time;
            }

            // Runs only on change. Renderers are on for any level above zero, and shaders swap
            // when crossing full visibility: 1 to 0.5 selects the alpha shader, 0.5 to 1 the
            // normal one. Opacity is set while the level is below 1.
            if (lastVisibilitylevel != VisibilityLevel)
            {
                foreach (var renderer in avatarSetup.AllRenderers)
                {
                    renderer.enabled = VisibilityLevel > 0f;
                }

                if (lastVisibilitylevel == 1 && VisibilityLevel < 1)
                {
                    SetRenderersMaterials();
                }

                if (lastVisibilitylevel < 1 && VisibilityLevel == 1)
                {
                    SetRenderersMaterials();
                }

                if (VisibilityLevel < 1)
                    UpdateRenderersAlpha();

                lastVisibilitylevel = VisibilityLevel;
            }
        }

        /// <summary>
        /// Picks one of two finish states, the overcome pair when a competitor was beaten, and
        /// cross-fades with a normalized transition duration of 1.
        /// </summary>
        public void TriggerLiveSegmentFinishAnimation(bool competitorBeaten)
        {
            int[] normalAnimations = { AnimatorHash.LiveSegmentFinishNormal1, AnimatorHash.LiveSegmentFinishNormal2 };
            int[] overcomeAnimations = { AnimatorHash.LiveSegmentFinishOvercome1, AnimatorHash.LiveSegmentFinishOvercome2 };

            int[] anims = competitorBeaten ? overcomeAnimations : normalAnimations;

            int rnd = new System.Random().Next(anims.Length);

            animator.CrossFade(anims[rnd], 1f);
        }

        private void FixedUpdate()
        {
            // Wheels turn only while unpaused and moving. Speeds below 10 are scaled by 360; at 10
            // or above a fixed constant replaces Speed. The mapped angle is clamped to 0..6.5
            // degrees per fixed step.
            if (!Paused && Speed > 0f)
            {
                double angularSpeed = 360.0 * ((Speed < SpeedLimitForWheelRotation) ? Speed : 2.3463451135114624);

                float rotAngle = (float)VTMath.Clamp(VTMath.Lerp(0, 0, MaxAngularSpeed, MaxAnglePerFrame, angularSpeed), 0, MaxAnglePerFrame);

                wheelFront.transform.Rotate(Vector3.right, rotAngle);
                wheelRear.transform.Rotate(Vector3.right, rotAngle);
            }
        }

        protected override void SetupModels()
        {
            // Each part path comes from the Get* helpers below; InitMaterials runs last so
            // textures and colours are applied after every part is set up.
            avatarSetup.SetupModels(ARModelLoader.GetResourceModel(GetBike()), CharacterPartData.PartType.Bike);
            avatarSetup.SetupWheels(ARModelLoader.GetResourceModel(GetWheels()));
            avatarSetup.SetupModels(ARModelLoader.GetResourceModel(GetHelmet()), CharacterPartData.PartType.Helmet);
            avatarSetup.SetupModels(ARModelLoader.GetResourceModel(GetBoots()), CharacterPartData.PartType.Shoes);
            avatarSetup.SetupModels(ARModelLoader.GetResourceModel(GetGlasses()), CharacterPartData.PartType.Glasses);
            avatarSetup.SetupModels(ARModelLoader.GetResourceModel(GetJersey()), CharacterPartData.PartType.Jersey);
            avatarSetup.SetupModels(ARModelLoader.GetResourceModel(GetHair()), CharacterPartData.PartType.Hair);
            avatarSetup.SetupModels(ARModelLoader.GetResourceModel(GetWatch()), CharacterPartData.PartType.Watch);
            avatarSetup.SetupModels(ARModelLoader.GetResourceModel(GetBibs()), CharacterPartData.PartType.Bibs);
            avatarSetup.SetupModels(ARModelLoader.GetResourceModel(GetSocks()), CharacterPartData.PartType.Socks);
            avatarSetup.SetupModels(ARModelLoader.GetResourceModel(GetGloves()), CharacterPartData.PartType.Gloves);
            avatarSetup.SetupModels(ARModelLoader.GetResourceModel(GetHead()), CharacterPartData.PartType.Head);
            avatarSetup.SetupModels(ARModelLoader.GetResourceModel(GetBody()), CharacterPartData.PartType.Body);

            InitMaterials();
        }

        protected override void InitMaterials()
        {
            base.InitMaterials();

            avatarSetup.SetOtherPartTexture(CharacterPartData.PartType.Bike, BikeTexture);
            avatarSetup.SetOtherPartTexture(CharacterPartData.PartType.Helmet, HelmTexture);
        }

        private void PlanNextLook()
        {
            // The next look comes 6 to 15 s from now while riding, or 6 to 10 s when paused; each
            // call also re-randomizes idle animation speed within 0.667..1.333.
            lookTime = Time.time + Random.Range(MaxTurnAngle, Paused ? MaxTurnAngleChange : LeanAngleSoftStageLength);
            animator.SetFloat(AnimatorHash.idleAnimSpeed, Random.Range(.667f, 1.333f));
        }

        /// <summary>
        /// Sets DifficultyLevel to 0, 1 or 2 from Power and Weight. Level 2 holds for 2 s after any
        /// peak, level 1 needs Power/Weight above 2, and anything else gives 0.
        /// </summary>
        private void UpdateDiffciulityLevel()
        {
            // Average over the ten slots, taken from the window as it stood before this frame's
            // possible write.
            float rollingWpkPS = PowerWinSum / (float)MaxTurnAngleChange;

            // window of power for 1 second
            if (System.Math.Abs(Time.time - lastPowerWinWrite) >= 1f)
            {
                // Once a second: advance to the next slot, replace its old sample with the current
                // Power and update the running sum; the first write lands in slot 1.
                lastPowerWinIndex++;
                lastPowerWinIndex %= PowerWindowSize;

                PowerWinSum -= powerWindow[lastPowerWinIndex];
                powerWindow[lastPowerWinIndex] = Power;
                PowerWinSum += Power;

                lastPowerWinWrite = Time.time;
                rollingWpkPS = PowerWinSum / (float)MaxTurnAngleChange;

                // E.g. average 150 and Weight 70: Power 200 is above 180, and 200/70 ≈ 2.86 is
                // above 2, so the streak grows. Any other second resets it to 0.
                if (Power > rollingWpkPS * 1.2f && Power / Weight > 2f)
                {
                    powerPeakSum++;
                }
                else
                {
                    powerPeakSum = 0;
                }
            }

            // short peak in power
            if (Power / Weight > 8f || powerPeakSum > 2 || (Power > rollingWpkPS * 3f && Power / Weight > 2f))
            {
                // A peak is any of: Power/Weight above 8, three or more consecutive rising
                // seconds, or more than three times the average while Power/Weight is above 2.
                // With Weight 0, a positive Power divides to infinity and counts as a peak.
                lastPowerPeak = Time.time;
            }

            // after the peak in power keep the highest level for last 2 seconds
            if (System.Math.Abs(Time.time - lastPowerPeak) < 2f)
            {
                DifficultyLevel = 2;
                return;
            }

            if (Power / Weight > 2f)
            {
                DifficultyLevel = 1;
                return;
            }

            DifficultyLevel = 0;
        }

        /// <summary>
        /// Full visibility uses the normal shader and any other level the alpha shader, for every
        /// material avatarSetup lists.
        /// </summary>
        protected virtual void SetRenderersMaterials()
        {
            foreach (var material in avatarSetup.AllMaterials)
            {
                material.shader = (VisibilityLevel == 1) ? shaderNormal : shaderAplha;
            }
        }

        protected virtual void UpdateRenderersAlpha()
        {
            foreach (var material in avatarSetup.AllMaterials)
            {
                // Writes VisibilityLevel unchanged as the _Opacity value.
                material.SetFloat(ShaderID.opacity, VisibilityLevel);
            }
        }

        /// <summary>
        /// Time-trial riders get the time-trial bike and helmet, and GetGlasses gives them null.
        /// </summary>
        private string GetBike()
        {
            if (TimeTrialBike)
                return ARModelLoader.GetTimeTrialBike(Male);
            else
                return ARModelLoader.GetDefaultBike(Male);
        }

        private string GetHelmet()
        {
            if (TimeTrialBike)
                return ARModelLoader.GetTimeTrialHelmet(Male);
            else
                return ARModelLoader.GetDefaultHelmet(Male);
        }

        /// <summary>
        /// Returns null for time-trial riders, and that null is passed on to GetResourceModel.
        /// </summary>
        private string GetGlasses()
        {
            if (TimeTrialBike)
                return null;
            else
                return ARModelLoader.GetGlasses(Male);
        }

        private string GetWheels()
        {
            return ARModelLoader.GetDefaultWheels(Male);
        }

        private string GetBoots()
        {
            return ARModelLoader.GetBootsCycling(Male);
        }

        private string GetBibs()
        {
            return ARModelLoader.GetDefaultBibs(Male);
        }

        private string GetJersey()
        {
            return ARModelLoader.GetDefaultJersey(Male);
        }

        private string GetSocks()
        {
            return ARModelLoader.GetDefaultSocks(Male);
        }

        private string GetHair()
        {
            return ARModelLoader.GetDefaultHair(Male);
        }

        private string GetWatch()
        {
            return ARModelLoader.GetDefaultWatch(Male);
        }

        private string GetBody()
        {
            return ARModelLoader.GetDefaultBody(Male);
        }

        private string GetHead()
        {
            return ARModelLoader.GetDefaultHead(Male);
        }

        private string GetGloves()
        {
            return ARModelLoader.GetDefaultGloves(Male);
        }
    }
}
