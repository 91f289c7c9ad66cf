/*
 * Shared base for the sign-up screens. It builds a full-screen background texture under a dark
 * overlay, a logo, and a dialog layer covering the whole screen. Awake takes the update manager
 * from the IoC container. Start uses it to show the update-required dialog, then moves the dialog
 * layer to the last sibling so it draws above the widgets subclasses add after base.Initialize.
 * DoLoginWith checks the same update flag and a single in-progress flag before each login, and
 * shows the waiting indicator around it.
 */
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Updater;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using Sydenor.UI.Dialog;
using PeldaRia.UI;
using PeldaRia.UI.ToggleBar;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Login.SignUp {

    public class BaseSignUpScreen : BaseScreen {

        protected const float InputHeight = 44;
        protected const int Spacing = 16;
        protected const int SpacingWithErrorMessage = 24;
        protected const int Padding = 20;

        private const string BackgroundImagePath = "Images/Backgrounds/background_login";
        private const string SydenorLogoPath = "Images/logoSydenorInverted";



        /// <summary>
        /// Set while a login action runs. DoLoginWith returns early while it is true, so a second
        /// tap cannot start a parallel login.
        /// </summary>
        private bool loginInProgress; 
        private AppVersionManager updater;

        protected UIWaitingIndicatorView WaitingScreen;
        protected UIRawImage SydenorLogoImage;
        protected UIRawImage BackgroundImage;
        protected UIView OverlayView;
        protected DialogsView dialogs;

        #region MonoBehaviour
        protected override void Awake()
        {
            base.Awake();
            updater = IoC.Get<AppVersionManager>();
        }

        protected override void Start()
        {
            base.Start();
            if (updater.IsRequiredUpdate) {
                ShowUpdateRequired();
            }
            dialogs.SetAsLastSibling();
        }
        #endregion
        #region Base
        protected override void Initialize()
        {
            base.Initialize();

            BackgroundImage = UIRect.Create<UIRawImage>(transform, nameof(BackgroundImage));
            BackgroundImage.Texture = Resources.Load<Texture2D>(BackgroundImagePath);

            OverlayView = UIRect.Create<UIView>(transform, nameof(OverlayView));
            OverlayView.BackgroundColor = Colors.Black64;   

            SydenorLogoImage = UIRect.Create<UIRawImage>(transform);
            SydenorLogoImage.Texture = Resources.Load<Texture2D>(SydenorLogoPath);
            SydenorLogoImage.Size = new Vector2(126, 32);


            dialogs = UIRect.Create<DialogsView>(transform);
        }
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The background is scaled to fill the screen and centred. The overlay copies its size
            // and centre, so the tint covers exactly the image.
            UIUtils.SetImageSizeToFill(BackgroundImage, Width, Height);
            BackgroundImage.Center = Size / 2;

            OverlayView.Size = BackgroundImage.Size;
            OverlayView.Center = BackgroundImage.Center;

            SydenorLogoImage.Layout(0.5f, 0, 0.5f, 0, 0, 32, 0, 0);

            dialogs.Size = Size;
            dialogs.Center = Size / 2;
        }
        #endregion
        public void ShowWaitingScreen()
        {
            WaitingScreen.Show();
        }

        public void HideWaitingScreen()
        {
            WaitingScreen.Hide();
        }

        protected static UIButton CreateContinueButton(Transform parent)
        {
            var button = ButtonFactory.CreateGreen(parent, I18n.General.Get("continueButton"));
            button.name = "continueButton";
            return button;
        }

        /// <summary>
        /// Returns early if an UpdateRequiredDialog is already shown, so calls from both Start and
        /// DoLoginWith do not stack dialogs. For a CDN installation the main button opens the
        /// update screen of the parent UIController; otherwise it opens the update URL.
        /// </summary>
        protected virtual void ShowUpdateRequired() {
            if (dialogs.IsDialogDisplayed<UpdateRequiredDialog>()) {
                return;
            }
            dialogs.ShowDialog<UpdateRequiredDialog>().MainButtonClickAction = () => {
                if (updater.UpdateInfo.CdnInstallation) {
                    GetComponentInParent<UIController>().ShowUpdateScreen();
                    return;
                }
                UIUtils.OpenUrl(updater.UpdateInfo.Url);
            };
        }


        /// <summary>
        /// Gives the bar a pill shape: the 16 radius is half of the 32 height. Every item gets a
        /// Colors.Black25 background and a blue foreground, and text items get 14-point labels. On
        /// each value change the listener makes the label at the selected index s white and every
        /// other text item black. Items that are not UIToggleBarTextItem are skipped.
        /// </summary>
        protected static void SetToggleBarStyle(UIToggleBar toggleBar)
        {
            toggleBar.Height = 32f; 
            toggleBar.SetCornerRadius(16f);

            toggleBar.OnValueChanged.AddListener(s =>
            {
                for (var i = 0; i < toggleBar.ItemCount; ++i)
                {
                    var item = toggleBar.GetItem(i) as UIToggleBarTextItem;

                    if (item == null)
                    {
                        continue;
                    }

                    item.Label.Color = i == s ? Colors.White : Colors.Black;
                }
            });

            for (var i = 0; i < toggleBar.ItemCount; ++i)
            {
                var item = toggleBar.GetItem(i);

                item.Background.BackgroundColor = Colors.Black25;
                item.Foreground.BackgroundColor = Colors.Blue;

                var textItem = item as UIToggleBarTextItem;

                if (textItem != null) textItem.Label.FontSize = 14;
            }
        }

        /// <summary>
        /// The error is cleared only once the user is back in the field. The relayout flag makes
        /// spacing be recomputed without the error message.
        /// </summary>
        protected void RemoveErrorIfFocused(UIErrorHighlightedInputField input)
        {
            if (input.IsFocused && input.HasError) {
                input.SetError(false, null);
                NeedsLayoutChildren = true;
            }
        }

        /// <summary>
        /// A pending required update shows the dialog instead of logging in. The finally block
        /// releases the flag and the waiting screen even if loginAction throws, but only while the
        /// screen still exists. The exception itself still reaches the caller.
        /// </summary>
        protected async Task DoLoginWith(System.Func<Task> loginAction) {
            if (updater.IsRequiredUpdate) {
                ShowUpdateRequired();
                return;
            }
            if (loginInProgress) {
                return;
            }
            loginInProgress = true;
            ShowWaitingScreen();
            try {
                await loginAction();
            } finally {
                if (!IsDestroyed()) {
                    HideWaitingScreen();
                    loginInProgress = false;
                }
            }
        }
    }
}
