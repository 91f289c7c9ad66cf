/*
 * Builds the shared overlay for route training screens: a dialog layer, a menu button, and a row
 * of three video-mode buttons (rear, front, auto panorama). A sandglass spins over the panorama
 * button while VideoModePanoLoadingInprogress is set. Button clicks go to the controller's
 * SetVideoControlMode, and the controller reports the active mode back through
 * SetActiveVideoControlMode, which recolours and selects the buttons. Setting ShowVideoModeButtons
 * starts a slide animation that Update keeps running by requesting layout every frame.
 * LayoutVideoModeButtons reads that animation's progress and places the row to the left of the
 * button it is given.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Dashboard.Event;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using Sydenor.UI.RemoteAnalytics;
using PeldaRia.UI;
using PeldaRia.UI.Animations;
using PeldaRia.UI.FlashMessage;
using UnityEngine;
using UnityEngine.UI;

//vim: tabstop=4 noexpandtab

namespace Sydenor.UI.Training
{
    public abstract class BaseRouteTrainingScreen : BaseTrainingScreen
    {
        private const string MenuButtonIconPath = "Images/Icons/icon-cog";
        private const string VideoModeButtonIconRearPath = "Images/Icons/training-video-rear";
        private const string VideoModeButtonIconFrontPath = "Images/Icons/training-video-front";
        private const string VideoModeButtonIconPanoPath = "Images/Icons/training-video-pano";

        /// <summary>
        /// Sandglass icon that takes the panorama button's place while
        /// VideoModePanoLoadingInprogress is true; LayoutVideoModeButtons positions it and Update
        /// spins it.
        /// </summary>
        private UIImage panoLoadImage;

        /// <summary>
        /// Mode last applied by SetActiveVideoControlMode; a repeated call with the same mode
        /// returns before any colours are touched.
        /// </summary>
        private VideoControlMode lastVideoControlMode;

        protected UIButton videoModeRearButton;
        protected UIButton videoModePanoButton;
        protected UIButton videoModeFrontButton;
        protected bool showVideoModeButtons;
		/// <summary>
		/// Progress of the show/hide slide, from 0 (hidden) to 1 (shown). It is null when no slide
		/// is running, and that null is what stops Update from forcing layout.
		/// </summary>
		private FloatAnimation videoModeButtonsAnimStatus;

        protected DialogsView dialogsView;
        
        /// <summary>
        /// Null when the attached controller is not a BaseRouteTrainingScreenController; the click
        /// handlers and ShowUpdateRequiredDialog use it without a check.
        /// </summary>
        public BaseRouteTrainingScreenController Controller => controller as BaseRouteTrainingScreenController;
        
        public virtual bool ShowVideoModeButtons
        {
            get
            {
                return showVideoModeButtons;
            }
            set
            {
                if (showVideoModeButtons == value)
                {
                    return;
                }
				
				// Starts from the current animated value, not the end state, so reversing in
				// mid-slide continues from where the buttons are instead of jumping.
				float fromValue = showVideoModeButtons ? 1f : 0f;
				if (videoModeButtonsAnimStatus != null)
				{
					fromValue = (float)videoModeButtonsAnimStatus.GetValue();
                }
				
				// The third argument is the distance still to travel. Showing from a half-way 0.4
				// gives FloatAnimation(0.4, 1, 0.6), and hiding from 0.4 gives FloatAnimation(0.4,
				// 0, 0.4).
				if (value)
				{
					videoModeButtonsAnimStatus = new FloatAnimation(fromValue, 1f, 1f - fromValue);
				}
				else
				{
					videoModeButtonsAnimStatus = new FloatAnimation(fromValue, 0f, fromValue);
                }
                
                showVideoModeButtons = value;
            }
        }
		
		public bool VideoModePanoLoadingInprogress { get; set; }
        
        protected override void Initialize()
        {
            base.Initialize();

            dialogsView = UIRect.Create<DialogsView>(transform);
            // With raycasts off, this layer (sized to the whole screen in LayoutChildren) does not
            // itself catch clicks meant for the controls.
            dialogsView.RaycastTarget = false;

            videoModeRearButton = ButtonFactory.CreateBlack(transform);
            videoModeRearButton.name = "videoModeRearButton";
            videoModeRearButton.OnClick.AddListener(VideoModeRearClicked);
            videoModeRearButton.Icon = Resources.Load<Sprite>(VideoModeButtonIconFrontPath);
            // The icon is scaled to 0.163 of the sprite's native size and centred in the button;
            // the other two buttons use the same settings.
            videoModeRearButton.Image.Size = videoModeRearButton.Image.NativeSize * 0.163f;
            videoModeRearButton.Image.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            
            videoModeRearButton.GetAnalytics().Init("Training_CameraRear", "RouteTrainingScreen_VideoModeRearButton");
            
            videoModeFrontButton = ButtonFactory.CreateBlack(transform);
            videoModeFrontButton.name = "videoModeFrontButton";
            videoModeFrontButton.OnClick.AddListener(VideoModeFrontClicked);
            videoModeFrontButton.Icon = Resources.Load<Sprite>(VideoModeButtonIconRearPath);
            videoModeFrontButton.Image.Size = videoModeFrontButton.Image.NativeSize * 0.163f;
            videoModeFrontButton.Image.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            
            // ColorBlock is a struct, so it is copied, edited and assigned back; the front button
            // starts out blue before any mode is reported.
            var colorsBlockFront = videoModeFrontButton.ButtonComponent.colors;
            colorsBlockFront.normalColor = Colors.Blue;
            videoModeFrontButton.ButtonComponent.colors = colorsBlockFront;
            
            videoModeFrontButton.GetAnalytics().Init("Training_CameraFront", "RouteTrainingScreen_VideoModeFrontButton");
            
            videoModePanoButton = ButtonFactory.CreateBlack(transform);
            videoModePanoButton.name = "videoModePanoButton";
            videoModePanoButton.OnClick.AddListener(VideoModePanoClicked);
            videoModePanoButton.Icon = Resources.Load<Sprite>(VideoModeButtonIconPanoPath);
            videoModePanoButton.Image.Size = videoModePanoButton.Image.NativeSize * 0.163f;
            videoModePanoButton.Image.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            videoModePanoButton.GetAnalytics().Init("Training_CameraPanorama", "RouteTrainingScreen_VideoModePanoButton");

            // LayoutVideoModeButtons centres this image on the panorama button, and Update decides
            // whether it is shown.
            panoLoadImage = UIRect.Create<UIImage>(transform);
            panoLoadImage.name = "panoLoadImage";
            panoLoadImage.ImageComponent.sprite = Resources.Load<Sprite>("Images/Icons/sandglass-small");
        }
        
        public void ShowUpdateRequiredDialog()
        {
            // Keeps repeated calls from stacking a second update dialog.
            if (dialogsView.IsDialogDisplayed<UpdateRequiredDialog>())
            {
                return;
            }

            var dialog = dialogsView.ShowDialog<UpdateRequiredDialog>();
            dialog.MainButtonClickAction = Controller.UpdateApp;
            dialog.RightButtonClickAction = Controller.Close;
        }

        protected override UIButton CreateMenuButton()
        {
            var button = ButtonFactory.CreateBlack(transform, null, Resources.Load<Sprite>(MenuButtonIconPath), ButtonSize.Plain, ButtonStyle.Round);
            button.name = "menuButton";
            button.Image.Size = button.Image.NativeSize / 2;

            return button;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // Anchored top-right with a 10-unit inset from the top and right; 10 is also the shown
            // offset of the video-mode row in LayoutVideoModeButtons.
            menuButton.Layout(1, 0, 1, 0, 0, 10, 10, 0);
            dialogsView.Size = Size;
        }
        
        private void VideoModeFrontClicked()
        {
            Controller.SetVideoControlMode(VideoControlMode.Front);
        }

        private void VideoModeRearClicked()
        {
            Controller.SetVideoControlMode(VideoControlMode.Rear);
        }

        private void VideoModePanoClicked()
        {
            Controller.SetVideoControlMode(VideoControlMode.AutoPanorama);
        }
        
		protected virtual void LayoutVideoModeButtons(UIButton rightButtonInMenu)
		{
			// alphaPercent is the slide progress: the running animation's value, or else 1 or 0
			// according to ShowVideoModeButtons.
			float alphaPercent = 0f;

            if (videoModeButtonsAnimStatus != null)
            {
               alphaPercent = (float)videoModeButtonsAnimStatus.GetValue();
				
               // Dropping the finished animation ends the per-frame layout requests in Update;
               // this pass still uses its final value.
               if (videoModeButtonsAnimStatus.IsFinished)
               {
               		videoModeButtonsAnimStatus = null;
               }
            }
            else if (ShowVideoModeButtons)
            {
				alphaPercent = 1f;
            }
            
            // Interpolates the vertical offset from minus the button height to 10; with 60-unit
            // buttons and progress 0.5 the offset is Lerp(-60, 10, 0.5) = -25.
            float hideFrameOffset = Mathf.Lerp(videoModeRearButton.Height * -1, 10, alphaPercent);
            
            // Buttons chain leftwards. Each right inset is the width minus the previous button's
            // left edge plus 10, leaving a 10-unit gap, so the order from the right is the given
            // button, front, panorama, rear.
            videoModeFrontButton.Layout(1, 0, 1, 0, 0, hideFrameOffset, Width - rightButtonInMenu.Left + 10, 0);
            videoModePanoButton.Layout(1, 0, 1, 0, 0, hideFrameOffset, Width - videoModeFrontButton.Left + 10, 0);
            videoModeRearButton.Layout(1, 0, 1, 0, 0, hideFrameOffset, Width - videoModePanoButton.Left + 10, 0);

            panoLoadImage.Size = videoModePanoButton.Size * 0.9f;
            // The centre pivot lets Update rotate the sandglass in place; it is placed at the
            // panorama button's centre, and Z + 100 puts it in front of that button.
            panoLoadImage.RectTransform.pivot = new Vector2(0.5f, 0.5f);
            panoLoadImage.Left = videoModePanoButton.Left + (videoModePanoButton.Width / 2);
            panoLoadImage.Top = videoModePanoButton.Top + (videoModePanoButton.Height / 2);
            panoLoadImage.Z = videoModePanoButton.Z + 100;
        }

        protected override void Update()
        {
            base.Update();

            // While a slide animation exists, layout is requested every frame so
            // LayoutVideoModeButtons can move the buttons along.
            if (videoModeButtonsAnimStatus != null)
            {
                NeedsLayoutChildren = true;
            }
            
            // While loading, the panorama button is hidden and the sandglass turns 180 degrees per
            // second; otherwise its rotation is reset so it starts upright next time.
            if (VideoModePanoLoadingInprogress)
            {
                videoModePanoButton.Alpha = 0;
                panoLoadImage.transform.Rotate(new Vector3(0, 0, Time.deltaTime * 180), Space.Self);
                panoLoadImage.Active = true;
            }
            else
            {
                videoModePanoButton.Alpha = 1;
                panoLoadImage.transform.localRotation = Quaternion.identity;
                panoLoadImage.Active = false;
            }
        }

        public void SetActiveVideoControlMode(VideoControlMode activeMode)
        {
            if (lastVideoControlMode == activeMode)
            {
                return;
            }

            lastVideoControlMode = activeMode;
            
            // ColorBlock is a value type: colors ends up black and colorsBlock is a blue copy.
            // Each button gets one of the two, so only the button for activeMode is blue.
            var colors = videoModeRearButton.ButtonComponent.colors;
            
            colors.normalColor = Colors.Black;
            
            ColorBlock colorsBlock = colors;
            colorsBlock.normalColor = Colors.Blue;
            videoModeRearButton.ButtonComponent.colors = activeMode == VideoControlMode.Rear ? colorsBlock : colors;
            
            videoModeFrontButton.ButtonComponent.colors = activeMode == VideoControlMode.Front ? colorsBlock : colors;
            
            videoModePanoButton.ButtonComponent.colors = activeMode == VideoControlMode.AutoPanorama ? colorsBlock : colors;
            
            // Focus only moves when the buttons are shown; values other than these three modes
            // select nothing.
            if (showVideoModeButtons)
            {
                switch(activeMode)
                {
                    case VideoControlMode.AutoPanorama:
                        videoModePanoButton.ButtonComponent.Select();
                        break;
                    case VideoControlMode.Front:
                        videoModeFrontButton.ButtonComponent.Select();
                        break;
                    case VideoControlMode.Rear:
                        videoModeRearButton.ButtonComponent.Select();
                        break;
                }
            }
        }
    }
}
