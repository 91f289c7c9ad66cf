using Caliburn.Micro;
using PeldaRia.AR;
using PeldaRia.AR.Objects;
using PeldaRia.UI;
using Sydenor.Backend.AR;
using Sydenor.Backend.User;
using UnityEngine;

namespace Sydenor.UI.Common.Models.AvatarModel
{
    /// <summary>
    /// A 3D avatar placed in the UI: the gender's prefab, dressed by SetupModels with parts on one
    /// skeleton, coloured with the skin and jersey colours and textured for the jersey. The model
    /// is rebuilt by Initialize; the old one is destroyed at the end of the frame, so subclasses can
    /// still copy from it while building the new one.
    /// </summary>
    public abstract class BaseModelView : UIView
    {
        /// <summary>
        /// The layer of the avatar's objects, seen only by the avatar cameras.
        /// </summary>
        protected const int ModelLayer = 9;

        protected GameObject model;
        protected ARAvatarSetup avatarSetup;
        protected UserGender gender;
        protected Color skinColor;
        protected Color jerseyColor;
        protected ModelTexturesList modelTextures;

        private bool texturesReferenced;

        public int JerseyId { get; private set; }

        public virtual void Initialize(UserGender gender, Color skinColor, Color jerseyColor, int jerseyId)
        {
            this.gender = gender;
            this.skinColor = skinColor;
            this.jerseyColor = jerseyColor;
            LoadModelTextures(jerseyId);

            if (model != null)
            {
                Destroy(model);
            }

            model = Instantiate(GetModelPrefab(gender), transform);
            model.transform.localScale = Vector3.one * GetModelSize();
            model.transform.localRotation = GetModelRotation();
            model.transform.localPosition = GetModelPosition();

            avatarSetup = model.AddComponent<ARAvatarSetup>();
            avatarSetup.Init();

            SetupModels();
        }

        /// <summary>
        /// Rebuilds the model for the other gender's prefab and parts.
        /// </summary>
        public void SetGender(UserGender gender)
        {
            if (model != null && this.gender == gender)
            {
                return;
            }

            Initialize(gender, skinColor, jerseyColor, JerseyId);
        }

        public void SetSkinColor(Color color)
        {
            skinColor = color;
            avatarSetup?.SetBodyColor(BaseRenderer.ShaderID.colorCustom, color);
        }

        public void SetJerseyColor(Color color)
        {
            jerseyColor = color;
            avatarSetup?.SetJerseyColor(BaseRenderer.ShaderID.colorCustom, color);
        }

        /// <summary>
        /// Loads the jersey's textures and puts them on the model.
        /// </summary>
        public virtual void SetJersey(int jerseyId)
        {
            LoadModelTextures(jerseyId);
            ReloadModelTextures();
        }

        public virtual void ReloadModelTextures()
        {
            if (modelTextures != null)
            {
                avatarSetup?.SetTextureJersey(BaseRenderer.ShaderID.mainTex, modelTextures.JerseyTexture);
            }
        }

        protected abstract GameObject GetModelPrefab(UserGender gender);

        protected abstract void SetupModels();

        /// <summary>
        /// The model's place in this view, in UI units.
        /// </summary>
        protected abstract Vector3 GetModelPosition();

        protected abstract Quaternion GetModelRotation();

        /// <summary>
        /// The model's scale: UI units per model unit.
        /// </summary>
        protected abstract int GetModelSize();

        protected void SetLayerRecursively(GameObject obj)
        {
            obj.layer = ModelLayer;

            foreach (Transform child in obj.transform)
            {
                SetLayerRecursively(child.gameObject);
            }
        }

        protected void InitMaterials()
        {
            ReloadModelTextures();
            avatarSetup.SetJerseyColor(BaseRenderer.ShaderID.colorCustom, jerseyColor);
            avatarSetup.SetBodyColor(BaseRenderer.ShaderID.colorCustom, skinColor);
        }

        protected override void OnDestroy()
        {
            UnloadModelTextures();

            base.OnDestroy();
        }

        /// <summary>
        /// Takes a reference on the new jersey's textures before dropping the old one, so a jersey
        /// set again keeps its textures loaded.
        /// </summary>
        private void LoadModelTextures(int jerseyId)
        {
            var arManager = IoC.Get<ARManager>();
            modelTextures = arManager.LoadModelTextures(jerseyId, out var referenced);
            UnloadModelTextures();
            texturesReferenced = referenced;
            JerseyId = jerseyId;
        }

        private void UnloadModelTextures()
        {
            if (texturesReferenced)
            {
                IoC.Get<ARManager>().UnloadModelTextures(JerseyId);
                texturesReferenced = false;
            }
        }
    }
}
