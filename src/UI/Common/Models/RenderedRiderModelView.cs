using UnityEngine;

namespace Sydenor.UI.Common.Models
{
    /// <summary>
    /// The profile's rider avatar, drawn by its own camera into a texture of the view's size. One
    /// shared instance is moved between the views that show it.
    /// </summary>
    public class RenderedRiderModelView : RiderModelView
    {
        private static RenderedRiderModelView sharedInstance;

        private ModelViewRenderer modelRenderer;

        /// <summary>
        /// Made on first use, inactive and without a parent until a view takes it.
        /// </summary>
        public static RenderedRiderModelView SharedInstance
        {
            get
            {
                if (sharedInstance == null)
                {
                    sharedInstance = Create<RenderedRiderModelView>(null, nameof(RenderedRiderModelView));
                    sharedInstance.Active = false;
                }

                return sharedInstance;
            }
        }

        public static void DestroySharedInstanceImmediate()
        {
            if (sharedInstance != null)
            {
                DestroyImmediate(sharedInstance.gameObject);
                sharedInstance = null;
            }
        }

        protected override void Initialize()
        {
            base.Initialize();

            modelRenderer = new ModelViewRenderer(transform, ModelLayer);
        }

        public void Resize(float width, float height)
        {
            Size = new Vector2(width, height);
            modelRenderer.Resize(width, height);
        }

        protected override Vector3 GetModelPosition()
        {
            return new Vector3(Width / 2, -Height, 0f);
        }

        protected override Quaternion GetModelRotation()
        {
            return Quaternion.Euler(0f, 160f, 0f);
        }

        protected override int GetModelSize()
        {
            return 100;
        }

        protected override void OnDestroy()
        {
            modelRenderer?.Release();
            if (sharedInstance == this)
            {
                sharedInstance = null;
            }

            base.OnDestroy();
        }
    }
}
