/*
 * Base for animated avatar objects placed along a route. On Awake it adds and initializes an
 * ARAvatarSetup and caches the animator, two shaders looked up by name, and a property block. On
 * Start the subclass loads its models and the hierarchy is then moved to layer 9. Each frame it
 * lowers the object by the route's camera height before the base lane update, then pushes the
 * frame's spherical-harmonics ambient light to every avatar renderer. Subclasses supply
 * SetupModels, may extend InitMaterials and react to pause changes through OnPause.
 */
using PeldaRia.Utils;
using UnityEngine;

namespace PeldaRia.AR.Objects
{
    public abstract class BaseRenderer : ARLaneObject
    {
        protected ARAvatarSetup avatarSetup;
        protected Animator animator;
        protected Shader shaderNormal;
        protected Shader shaderAplha;
        protected MaterialPropertyBlock materialPropertyBlock;
        /// <summary>
        /// Starts true, so a renderer begins paused and OnPause first fires when Paused is set to
        /// false.
        /// </summary>
        private bool paused = true;

        public bool Male { get; protected set; }
        public Texture2D JerseyTexture { get; set; }
        public Color ColorSkin { get; set; }
        public Color ColorUser { get; set; }

        public bool Paused
        {
            get
            {
                return paused;
            }
            set
            {
                // Change-only: assigning the current value again does not call OnPause.
                if (value != paused)
                {
                    paused = value;
                    OnPause(paused);
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();

            avatarSetup = gameObject.AddComponent<ARAvatarSetup>();
            avatarSetup.Init();

            animator = GetComponent<Animator>();
            shaderAplha = Shader.Find("Sydenor/RiderShaderOneAlpha");
            shaderNormal = Shader.Find("Sydenor/RiderShaderOne");
            materialPropertyBlock = new MaterialPropertyBlock();
        }

        public void Initialize(bool isMale)
        {
            Male = isMale;
        }

        protected virtual void Start()
        {
            SetupModels();
            // Runs after SetupModels so that objects present in the hierarchy by then are moved to
            // the layer too.
            SetLayerRecursively(gameObject, 9);
            animator.avatar = null;
        }

        protected override void Update()
        {
            // Rebuilt each frame with x and z at zero, so any z offset a subclass wants must be
            // set again after this call.
            PositionOffset = new Vector3(0f, -route.CameraHeight, 0f);

            base.Update();

            UpdateAmbientLighting();
        }

        protected virtual void InitMaterials()
        {
            avatarSetup.SetTextureJersey(ShaderID.mainTex, JerseyTexture);
            avatarSetup.SetJerseyColor(ShaderID.colorCustom, ColorUser);
            avatarSetup.SetBodyColor(ShaderID.colorCustom, ColorSkin);
        }

        protected virtual void OnPause(bool paused) { }

        protected abstract void SetupModels();

        /// <summary>
        /// Depth-first: sets the object's layer, then recurses into every child transform, so the
        /// whole subtree ends on the same layer.
        /// </summary>
        protected void SetLayerRecursively(GameObject obj, int layer)
        {
            obj.layer = layer;

            foreach (Transform child in obj.transform)
            {
                SetLayerRecursively(child.gameObject, layer);
            }
        }

        private void UpdateAmbientLighting()
        {
            // The fractional frame is truncated, e.g. frame 12.7 uses coefficient set 12. Lighting
            // is left unchanged when no harmonics exist or the frame is past the end of the array.
            int intFrame = (int)frame;
            if (Route.SphericalHarmonics != null && intFrame < Route.SphericalHarmonics.Length)
            {
                SHUtils.SetSHCoefficientsToPropertyBlock(Route.SphericalHarmonics[intFrame], materialPropertyBlock, RenderSettings.ambientIntensity);
                
                // One property block is filled once and applied to all avatar renderers.
                for (int i = 0; i < avatarSetup.AllRenderers.Count; i++)
                {
                    avatarSetup.AllRenderers[i].SetPropertyBlock(materialPropertyBlock);
                }
            }
        }

        /// <summary>
        /// Property IDs are computed once in static initializers rather than looked up by string on
        /// each use.
        /// </summary>
        public struct ShaderID
        {
            public static int mainTex = Shader.PropertyToID("_MainTex");
            public static int opacity = Shader.PropertyToID("_Opacity");
            public static int colorCustom = Shader.PropertyToID("_ColorCustom");
        }
    }
}
