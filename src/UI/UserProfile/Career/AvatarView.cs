/*
 * Shows the user's avatar as a rounded 544×696 card with a rendered model behind an
 * appearance-settings button and a round full-screen button. Awake adds an AvatarViewController,
 * and Initialize reads that controller's SportProfile to pick the shared cycling or running model
 * instance. The controller pushes the user's appearance into the model through InitModel and the
 * SetModel methods; only the rider model takes a bike type. Because the model instance is shared
 * with other views, OnEnable reclaims it as this view's first child, and OnDestroy releases it
 * only while this view still holds it.
 */
using System;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.Models;
using Sydenor.UI.Common.Models.AvatarModel;
using Sydenor.UI.Factories;
using Sydenor.UI.RemoteAnalytics;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.UserProfile.Career
{
    public class AvatarView : UIView {
        /// <summary>
        /// Reference card size in UI units; Initialize applies it as the view's starting Size.
        /// </summary>
        public const float ReferenceWidth = 544;
        public const float ReferenceHeight = 696;
        /// <summary>
        /// Width over height of the reference card, about 0.78 (544 / 696).
        /// </summary>
        public const float ReferenceAspectRatio = ReferenceWidth / ReferenceHeight;

        private const string FullScreenIconPath = "Images/Icons/icon-fullscreen";
        
        public UIButton AppearanceSettingsButton { get; private set; }
        
        public UIButton FullScreenButton { get; private set; }

        public AvatarViewController Controller { get; private set; }

        public Action AppearanceSettingsButtonClicked { get; set; }
        
        public Action FullScreenButtonClicked { get; set; }
        
        /// <summary>
        /// When true, the model stays above the appearance button even while that button is hidden.
        /// When false and the button is hidden, the model can use the full height.
        /// </summary>
        public bool KeepAppearanceButtonOffset { get; set; } = true;

        /// <summary>
        /// The model's area shrinks by these insets in LayoutChildren, and the model is placed at
        /// the left and top insets.
        /// </summary>
        public Insets ModelViewInsets { get; set; } = Insets.zero;

        /// <summary>
        /// Shared instance chosen in CreateModelView. Other views can reparent it, so ownership is
        /// checked against transform.
        /// </summary>
        private BaseModelView modelView;


        protected override void Awake()
        {
            base.Awake();

            // Created here because Initialize needs Controller.SportProfile to choose the model
            // view.
            Controller = AddComponent<AvatarViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            Size = new Vector2(ReferenceWidth, ReferenceHeight);
            BackgroundColor = Colors.Workouts.Surface;
            SetCornerRadius(16);
            
            // The shared model is moved under this view and activated, even if another view held
            // it before.
            modelView = CreateModelView();
            modelView.Parent = transform;
            modelView.Active = true;

            AppearanceSettingsButton =
                ButtonFactory.Workouts.CreateMalachite(transform, I18n.Other.Get("profileAppearanceSettings"), null,
                    ButtonSize.Plain, ButtonFactory.Workouts.ButtonStyle.Plain, IconPosition.Left);
            AppearanceSettingsButton.name = "AppearanceSettingsButton";
            AppearanceSettingsButton.OnClick.AddListener(OnAppearanceSettingsButtonClicked);
            AppearanceSettingsButton.GetAnalytics().Init("Avatar_ShowGarage", "AvatarView_AppearanceSettings");

            FullScreenButton = ButtonFactory.CreateIconButton(transform, Resources.Load<Sprite>(FullScreenIconPath));
            FullScreenButton.name = "FullScreenButton";
            FullScreenButton.OnClick.AddListener(OnFullScreenButtonClicked);
            FullScreenButton.Size = new Vector2(48, 48);
            FullScreenButton.SetCornerRadius(float.MaxValue);
            // Hidden from the start; ShowFullScreenButton shows it by setting Active.
            FullScreenButton.Hidden = true;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            
            // modelView is null until Initialize runs. After that, another view may have taken the
            // shared model, so it is reattached, activated and moved behind the buttons before
            // layout is redone.
            if (modelView != null)
            {
                modelView.Parent = transform;
                modelView.Active = true;
                modelView.SetAsFirstSibling();
                LayoutChildren();
            }
        }
        
        protected override void OnDestroy()
        {
            // Releases the shared model only if it is still under this view. If another view has
            // already taken it, detaching it here would hide it from that view.
            if (modelView != null && modelView.Parent == transform)
            {
                modelView.Parent = null;
                modelView.Active = false;
            }
            
            base.OnDestroy();
        }
        
        private BaseModelView CreateModelView()
        {
            // Only cycling and running are handled. Any other profile throws, which aborts
            // Initialize.
            switch (Controller.SportProfile)
            {
                case SportProfile.Cycling:
                    return RenderedRiderModelView.SharedInstance;
                case SportProfile.Running:
                    return RenderedRunnerModelView.SharedInstance;
                default:
                    throw new ArgumentOutOfRangeException($"SportProfile");
            }
        }

        public void InitModel(UserGender gender, Color skinColor, Color jerseyColor, int jerseyId,
            BikeType bikeType = BikeType.Road)
        {
            // Only the rider model accepts a bike type. The runner goes through the base
            // Initialize, and bikeType is ignored.
            if (modelView is RenderedRiderModelView)
            {
                var rideModelView = modelView as RenderedRiderModelView;
                rideModelView.Initialize(gender, skinColor, jerseyColor, jerseyId, bikeType);
                return;
            }
            
            modelView.Initialize(gender, skinColor, jerseyColor, jerseyId);
        }
        
        public void SetModelGender(UserGender gender)
        {
            modelView.SetGender(gender);
        }
        
        public void SetModelSkinColor(Color color)
        {
            modelView.SetSkinColor(color);
        }
        
        public void SetModelJersey(int jerseyId)
        {
            modelView.SetJersey(jerseyId);
        }
        
        public void SetModelJerseyColor(Color color)
        {
            modelView.SetJerseyColor(color);
        }

        /// <summary>
        /// Has no effect when the runner model is shown.
        /// </summary>
        public void SetModelBike(BikeType bikeType)
        {
            if (modelView is RenderedRiderModelView)
            {
                var rideModelView = modelView as RenderedRiderModelView;
                rideModelView.SetBike(bikeType);
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The appearance button is centered, 40 units above the bottom edge. The full-screen
            // button sits 24 units in from the top-right corner.
            AppearanceSettingsButton.CenterX = Width / 2;
            AppearanceSettingsButton.Bottom = Height - 40.0f;

            FullScreenButton.Right = Width - 24.0f;
            FullScreenButton.Top = 24.0f;

            // Example: Height 696, button top 600 and inset top plus bottom 20 give a model height
            // of 580. A negative result is clamped to 0.
            var modelHeight = AppearanceSettingsButton.Active || KeepAppearanceButtonOffset
                ? AppearanceSettingsButton.Top
                : Height;

            modelHeight = Mathf.Max(0, modelHeight - ModelViewInsets.topBottom);

            var modelWidth = Mathf.Max(0, Width - ModelViewInsets.leftRight);

            // Resize exists only on the concrete types. A model of any other type keeps its size
            // but is still positioned.
            if (modelView is RenderedRiderModelView)
            {
                var riderModelView = modelView as RenderedRiderModelView;
                riderModelView.Resize(modelWidth, modelHeight);
            }
            else if (modelView is RenderedRunnerModelView)
            {
                var runnerModelView = modelView as RenderedRunnerModelView;
                runnerModelView.Resize(modelWidth, modelHeight);
            }

            modelView.Position = new Vector2(ModelViewInsets.left, ModelViewInsets.top);
        }

        private void OnAppearanceSettingsButtonClicked()
        {
            AppearanceSettingsButtonClicked?.Invoke();
        }
        
        private void OnFullScreenButtonClicked()
        {
            FullScreenButtonClicked?.Invoke();
        }
        
        /// <summary>
        /// With KeepAppearanceButtonOffset false, this also changes how much height the next layout
        /// gives the model.
        /// </summary>
        public void ShowAppearanceSettingsButton(bool show)
        {
            AppearanceSettingsButton.Active = show;
        }

        /// <summary>
        /// The full-screen button starts hidden in Initialize.
        /// </summary>
        public void ShowFullScreenButton(bool show)
        {
            FullScreenButton.Active = show;
        }
    }
}
