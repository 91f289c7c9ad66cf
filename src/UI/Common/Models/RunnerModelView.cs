/*
 * Builds a running avatar from gender-specific runner parts and keeps it posed at each fixed step;
 * unlike the cyclist, this class has no animator logic, wheels, textures or jersey handling.
 */
using UnityEngine;
using Sydenor.Backend.User;
using PeldaRia.AR;
using PeldaRia.AR.Characters;
using BaseModelView = Sydenor.UI.Common.Models.AvatarModel.BaseModelView;

namespace Sydenor.UI.Common.Models
{
    public abstract class RunnerModelView : BaseModelView
    {
        /// <summary>
        /// Only the pose is refreshed here; there is no mode timer and there are no look triggers.
        /// </summary>
        void FixedUpdate()
        {
            if (model != null)
            {
                Vector3 offsetWorld = GetModelRotation() * Vector3.zero;

                model.transform.localRotation = GetModelRotation();
                model.transform.localPosition = GetModelPosition() + offsetWorld;
            }
        }

        protected override GameObject GetModelPrefab(UserGender gender)
        {
            if (gender == UserGender.Male)
            {
                return ARModelLoader.GetRunnerMalePrefab();
            }
            else
            {
                return ARModelLoader.GetRunnerFemalePrefab();
            }
        }

        /// <summary>
        /// Only four parts are attached: shoes, jersey, hair and body. The layer and materials are
        /// set after them.
        /// </summary>
        protected override void SetupModels()
        {
            avatarSetup.SetupModels(ARModelLoader.GetResourceModel(GetBoots()), CharacterPartData.PartType.Shoes);
            avatarSetup.SetupModels(ARModelLoader.GetResourceModel(GetJersey()), CharacterPartData.PartType.Jersey);
            avatarSetup.SetupModels(ARModelLoader.GetResourceModel(GetHair()), CharacterPartData.PartType.Hair);
            avatarSetup.SetupModels(ARModelLoader.GetResourceModel(GetBody()), CharacterPartData.PartType.Body);

            SetLayerRecursively(model);

            InitMaterials();
        }

        /// <summary>
        /// Left empty, so texture reloads have no effect on this avatar.
        /// </summary>
        public override void ReloadModelTextures()
        {
        }

        /// <summary>
        /// Left empty, so changing the jersey has no effect on this avatar.
        /// </summary>
        public override void SetJersey(int jerseyId)
        {
        }

        /// <summary>
        /// Each part name is chosen by gender, using the running variants of the parts.
        /// </summary>
        private string GetBoots()
        {
            return ARModelLoader.GetBootsRunning(gender == UserGender.Male);
        }

        private string GetJersey()
        {
            return ARModelLoader.GetDefaultJerseyRunning(gender == UserGender.Male);
        }

        private string GetBody()
        {
            return ARModelLoader.GetDefaultBodyRunning(gender == UserGender.Male);
        }

        private string GetHair()
        {
            return ARModelLoader.GetDefaultHairRunning(gender == UserGender.Male);
        }
    }
}
