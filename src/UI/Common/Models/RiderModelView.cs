/*
 * Builds and animates a cyclist avatar on a looping idle cycle. Initialize builds the model
 * through the base class, choosing the bike, helmet and glasses by bike type. It then either
 * copies the parameters and states of the previous animator onto the new one, or sets up a fresh
 * animator in the stopped mode. Each fixed step, FixedUpdate keeps the model posed, flips between
 * pedalling and stopped every 15 seconds, spins the wheels while pedalling, and fires a random
 * look trigger every 6 to 15 seconds. SetBike rebuilds the whole model when the bike type changes.
 */
using UnityEngine;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using PeldaRia.AR;
using PeldaRia.AR.Characters;
using PeldaRia.UI;
using BaseModelView = Sydenor.UI.Common.Models.AvatarModel.BaseModelView;

namespace Sydenor.UI.Common.Models
{
    public abstract class RiderModelView : BaseModelView
    {
        /// <summary>
        /// Parameter hashes are computed once, so animator calls don't hash strings each time; each
        /// string must match a parameter name in the animator controller exactly.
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
            
            public static int prestartIdle = Animator.StringToHash("InPrestartIdle");
            
            public static int lockChanges = Animator.StringToHash("LockImmediateChanges");
            
        }
        
        private BikeType bikeType;
        private Transform wheelRear;
        private Transform wheelFront;

        /// <summary>
        /// pedalingMode and modeElapsedTime drive the 15-second mode flip; lookTime is the
        /// Time.time at which the next look trigger fires.
        /// </summary>
        private bool pedalingMode;
        private float modeElapsedTime;
        private float lookTime;
        
        /// <summary>
        /// Null until the first Initialize. On a later Initialize it still refers to the animator
        /// of the model built before, which CopyAnimatorValues reads before replacing it with the
        /// new model's animator.
        /// </summary>
        private Animator animator;

        public virtual void Initialize(UserGender gender, Color skinColor, Color jerseyColor, int jerseyId,
            BikeType bikeType)
        {
            // The type is stored before building so that GetBike, GetHelmet and GetGlasses pick
            // the matching parts.
            this.bikeType = bikeType;
            Initialize(gender, skinColor, jerseyColor, jerseyId);
        }

        public override void Initialize(UserGender gender, Color skinColor, Color jerseyColor, int jerseyId)
        {
            base.Initialize(gender, skinColor, jerseyColor, jerseyId);

            // Wheel transforms are fetched again for each new model; FixedUpdate spins them only
            // when both are found.
            avatarSetup.GetWheels(ref wheelFront, ref wheelRear);
            
            // try copying current values or create a set of new ones
            if (animator != null)
            {
                CopyAnimatorValues(animator);
            }
            else
            {
                // First build: start in the stopped mode, set the changes-lock flag and plan a
                // randomly timed first look.
                SetPedalingMode(false);
            
                animator = model.GetComponent<Animator>();
                animator.SetBool(AnimatorHash.lockChanges, true);
                
                PlanNextLook();
            }
            // The avatar is cleared on both paths, after any copying is done.
            animator.avatar = null;
        }

        /// <summary>
        /// Copies every float, bool and int parameter from animatorRef onto this model's animator,
        /// matched by name hash; triggers are skipped. Then, on layers 0 and 1, it jumps with zero
        /// blend time to the same state, if the new controller has it, at the same point in the
        /// cycle. Example: a normalizedTime of 3.4 resumes at 0.4.
        /// </summary>
        public void CopyAnimatorValues(Animator animatorRef)
        {
            animator = model.GetComponent<Animator>();
            
            foreach (AnimatorControllerParameter parameter in animatorRef.parameters)
            {
                switch (parameter.type)
                {
                    case AnimatorControllerParameterType.Float:
                        animator.SetFloat(parameter.nameHash, animatorRef.GetFloat(parameter.nameHash)); 
                        break;
                    case AnimatorControllerParameterType.Bool:
                        animator.SetBool(parameter.nameHash, animatorRef.GetBool(parameter.nameHash));
                        break;
                    case AnimatorControllerParameterType.Int:
                        animator.SetInteger(parameter.nameHash, animatorRef.GetInteger(parameter.nameHash));
                        break;
                }
            }

            AnimatorStateInfo currentState = animatorRef.GetCurrentAnimatorStateInfo(0);
            if (animator.HasState(0, currentState.fullPathHash))
            {
                animator.CrossFade(currentState.fullPathHash, 0, 0, currentState.normalizedTime % 1);
            }
            
            currentState = animatorRef.GetCurrentAnimatorStateInfo(1);
            if (animator.HasState(1, currentState.fullPathHash))
            {
                animator.CrossFade(currentState.fullPathHash, 0, 1, currentState.normalizedTime % 1);
            }
        }

        public override void SetJersey(int jerseyId)
        {
            base.SetJersey(jerseyId);
            
        }

        /// <summary>
        /// Returns early for an unchanged type because any change rebuilds the whole model through
        /// Initialize with the stored gender, colours and jersey.
        /// </summary>
        public void SetBike(BikeType bikeType)
        {
            if (this.bikeType == bikeType)
            {
                return;
            }

            this.bikeType = bikeType;

            Initialize(gender, skinColor, jerseyColor, JerseyId);
        }

        public override void ReloadModelTextures()
        {
            base.ReloadModelTextures();

            // After the base reload, the bike and helmet textures are applied; only this avatar
            // has those parts.
            UpdateBikeTexture();
            UpdateHelmetTexture();
        }

        protected override GameObject GetModelPrefab(UserGender gender)
        {
            if (gender == UserGender.Male)
            {
                return ARModelLoader.GetBikerMalePrefab();
            }
            else
            {
                return ARModelLoader.GetBikerFemalePrefab();
            }
        }

        /// <summary>
        /// Each part name is resolved to a resource model and attached. Textures and materials are
        /// applied only after all parts are attached and the layer is set, so they also cover the
        /// parts added here.
        /// </summary>
        protected override void SetupModels()
        {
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

            SetLayerRecursively(model);

            UpdateBikeTexture();
            UpdateHelmetTexture();

            InitMaterials();
        }

        private void UpdateBikeTexture()
        {
            // With no modelTextures, the bike part's texture is left unchanged.
            if (modelTextures == null)
            {
                return;
            }

            avatarSetup.SetOtherPartTexture(CharacterPartData.PartType.Bike, modelTextures.BikeTexture);
        }

        private void UpdateHelmetTexture()
        {
            if (modelTextures == null)
            {
                return;
            }

            avatarSetup.SetOtherPartTexture(CharacterPartData.PartType.Helmet, modelTextures.HelmTexture);
        }


        // === PARTS SELECTION ===

        private string GetBike()
        {
            // A TimeTrial bike type gets the time-trial frame; every other type uses the default
            // frame.
            bool isMale = gender == UserGender.Male;
            if (bikeType == BikeType.TimeTrial)
            {
                return ARModelLoader.GetTimeTrialBike(isMale);
            }
            else
            {
                return ARModelLoader.GetDefaultBike(isMale);
            }
        }

        private string GetHelmet()
        {
            bool isMale = gender == UserGender.Male;
            if (bikeType == BikeType.TimeTrial)
            {
                return ARModelLoader.GetTimeTrialHelmet(isMale);
            }
            else
            {
                return ARModelLoader.GetDefaultHelmet(isMale);
            }
        }

        private string GetWheels()
        {
            return ARModelLoader.GetDefaultWheels(gender == UserGender.Male);
        }

        private string GetBoots()
        {
            return ARModelLoader.GetBootsCycling(gender == UserGender.Male);
        }

        private string GetBibs()
        {
            return ARModelLoader.GetDefaultBibs(gender == UserGender.Male);
        }

        private string GetJersey()
        {
            return ARModelLoader.GetDefaultJersey(gender == UserGender.Male);
        }

        private string GetHair()
        {
            return ARModelLoader.GetDefaultHair(gender == UserGender.Male);
        }

        private string GetSocks()
        {
            return ARModelLoader.GetDefaultSocks(gender == UserGender.Male);
        }

        private string GetWatch()
        {
            return ARModelLoader.GetDefaultWatch(gender == UserGender.Male);
        }

        private string GetBody()
        {
            return ARModelLoader.GetDefaultBody(gender == UserGender.Male);
        }

        private string GetHead()
        {
            return ARModelLoader.GetDefaultHead(gender == UserGender.Male);
        }

        private string GetGloves()
        {
            return ARModelLoader.GetDefaultGloves(gender == UserGender.Male);
        }

        private string GetGlasses()
        {
            // Time-trial riders get no glasses, so the part name is null.
            if (bikeType == BikeType.TimeTrial)
            {
                return null;
            }
            return ARModelLoader.GetGlasses(gender == UserGender.Male);
        }


        // === ANIMATION ===

        void FixedUpdate()
        {
            // Runs on the fixed timestep, so the mode timer advances by fixedDeltaTime.
            if (model != null)
            {
                UpdateModelTransform();

                // When lookTime has passed, the next look is planned first. Then one of three look
                // triggers is chosen with equal chance; the integer Random.Range excludes its
                // upper bound, so idleType is 0, 1 or 2.
                if (Time.time > lookTime)
                {
                    PlanNextLook();

                    int idleType = UnityEngine.Random.Range(0, 3);
                    switch (idleType)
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
                    }
                }
            }
        }
        
        protected override void OnEnable()
        {
            base.OnEnable();

            // Poses the model as soon as the object is enabled instead of waiting for the next
            // fixed step.
            if (model != null)
            {
                UpdateModelTransform();
            }
        }

        private void UpdateModelTransform()
        {
            Vector3 offsetWorld = GetModelRotation() * Vector3.zero;

            model.transform.localRotation = GetModelRotation();
            model.transform.localPosition = GetModelPosition() + offsetWorld;

            // After more than 15 seconds in one mode the mode flips; SetPedalingMode resets the
            // timer to 0 before this step's time is added.
            if (modeElapsedTime > 15.0f)
            {
                SetPedalingMode(!pedalingMode);
            }

            modeElapsedTime += Time.fixedDeltaTime;

            // Gives the randomizer parameter a new value between 0 and 1 at every fixed step.
            animator.SetFloat(AnimatorHash.randomizer, UnityEngine.Random.value);

            // The wheels turn 5 degrees per fixed step only while pedalling and outside the
            // pre-start idle; at a 0.02 s fixed step that is 250 degrees per second.
            if (wheelFront != null && wheelRear != null && pedalingMode &&
                !animator.GetBool(AnimatorHash.prestartIdle))
            {
                wheelFront.Rotate(Vector3.right, 5.0f);
                wheelRear.Rotate(Vector3.right, 5.0f);
            }
        }

        private void PlanNextLook()
        {
            // The next look comes 6 to 15 seconds from now, and the idle animation speed is set to
            // between about two thirds and four thirds.
            lookTime = Time.time + UnityEngine.Random.Range(6.0f, 15.0f);
            animator.SetFloat(AnimatorHash.idleAnimSpeed, UnityEngine.Random.Range(0.667f, 1.333f));
        }

        private void SetPedalingMode(bool pedaling)
        {
            // On the first Initialize this runs before the animator field is set, so the animator
            // is fetched here.
            if (!animator)
            {
                animator = model.GetComponent<Animator>();
                animator.avatar = null;
            }

            if (pedaling)
            {
                // Pedalling sets difficulty mode 2, cadence 60 and speed 10, then fires the change
                // trigger; stopping sets speed to 0 and fires the stop trigger.
                animator.SetInteger(AnimatorHash.difficultyMode, 2);

                animator.SetFloat(AnimatorHash.cadence, 60);
                animator.SetFloat(AnimatorHash.speed, 10);
                animator.SetTrigger(AnimatorHash.padallingChanged);
            }
            else
            {
                animator.SetFloat(AnimatorHash.speed, 0);
                animator.SetTrigger(AnimatorHash.rideStop);
            }

            pedalingMode = pedaling;
            // The timer is reset so that the next flip comes another 15 seconds later.
            modeElapsedTime = 0;
        }
    }
}
