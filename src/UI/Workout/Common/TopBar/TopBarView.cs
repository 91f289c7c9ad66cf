/*
 * Builds the workout top bar: the sensors view at the left, breadcrumb navigation centred, and at
 * the right a buy button, the career badge with its level and the user avatar button.
 * TopBarViewController fills in user and career data, and MediaCache refresh events replace the
 * avatar when its URL matches. A SubscriptionController drives the buy button, a dialogs view that
 * Start moves onto the top screen, and the waiting indicator through the callbacks set in
 * Initialize. LayoutChildren places items from the right edge inward and sizes the breadcrumb to
 * the space between both sides.
 */
using System;
using System.Text.RegularExpressions;
using Sydenor.Backend.Http;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Factories;
using Sydenor.UI.RemoteAnalytics;
using Sydenor.UI.Subscription;
using PeldaRia.UI;
using ButtonFactory = Sydenor.UI.Factories.ButtonFactory;
using PeldaRia.UI.Dialogs;
using UnityEngine;
using UnityEngine.Events;
using PeldaRia.Utils;

namespace Sydenor.UI.Workout.Common.TopBar
{
    public class TopBarView : UIView
    {

        #region Constants

        /// <summary>
        /// Applied in Initialize.
        /// </summary>
        public const int DefaultHeight = 96;

        #endregion

        #region Fields

        /// <summary>
        /// Invoked after a subscription dialog is brought to the front; it may be null.
        /// </summary>
        public Action UpdateNavigationAction;

        private SensorsView sensorsView;
        private BreadcrumbNavigationView breadCrumbNavigationView;
        private UIButton buyButton;
        private UIButton userButton;
        private UIView shadowView;
        private UICachedRawImageView careerLevelImage;
        private UILabel careerLevelLabel;
        private TopBarActivityIndicatorView activityIndicatorView;
        private TopBarViewController controller;
        private string avatarUrl;
        private SubscriptionController subscriptionController;
        private UIDialogsView dialogsView;
        private UIWaitingIndicatorView startIndicator;
        #endregion

        #region Lifecycle

        protected override void Awake()
        {
            base.Awake();

            controller = AddComponent<TopBarViewController>();

            // Matched by the removal in OnDestroy.
            MediaCache.ItemRefreshed += MediaCache_ItemRefreshed;
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Background is set before UpdateCareerLevelImageColor below, which copies it into the
            // not yet loaded career image.
            Height = DefaultHeight;
            BackgroundColor = Colors.Workouts.Background;

            breadCrumbNavigationView = Create<BreadcrumbNavigationView>(transform);

            sensorsView = Create<SensorsView>(transform);

            buyButton = ButtonFactory.Workouts.CreateJonquil(transform, I18n.Workout.Get("buy"), null, ButtonSize.Small,
                Factories.ButtonFactory.Workouts.ButtonStyle.Plain, IconPosition.Left);
            // Starts hidden; the button is handed to SubscriptionController below.
            buyButton.Hidden = true;
            buyButton.name = "buyButton";

            careerLevelImage = UIView.Create<UICachedRawImageView>(transform);
            careerLevelImage.name = "careerLevelImage";
            careerLevelImage.Size = new Vector2(40, 40);
            // Runs when the image loads to switch it to white; the direct call gives the initial
            // unloaded look.
            careerLevelImage.Loaded = UpdateCareerLevelImageColor;
            UpdateCareerLevelImageColor();

            careerLevelLabel = LabelFactory.Create(transform, 24, Fonts.Workouts.BarlowCondensed700);
            careerLevelLabel.name = "careerLevelLabel";
            careerLevelLabel.Color = Colors.Workouts.White;

            userButton = UIView.Create<UIButton>(transform, "userButton");
            userButton.BackgroundColor = Colors.Clear;
            userButton.MinWidth = 44;
            userButton.LeftInset = 0;
            userButton.RightInset = 0;
            userButton.Space = 16;
            userButton.Label.Color = Colors.Workouts.White;
            userButton.Label.Font = Fonts.Workouts.Roboto700;
            userButton.Label.FontSize = 20;
            userButton.OnClick.AddListener(controller.ShowUserProfileScreen);
            userButton.AddComponent<MouseOverPointer>();

            shadowView = UIView.Create<UIView>(transform, "shadowView");
            shadowView.BackgroundColor = Colors.Workouts.White16;
            shadowView.Height = 1;

            activityIndicatorView = UIView.Create<TopBarActivityIndicatorView>(transform);
            activityIndicatorView.Height = 1;

            // The dialogs container itself is not a raycast target; Start reparents it to the top
            // screen.
            dialogsView = Create<UIDialogsView>(transform);
            dialogsView.RaycastTarget = false;
            dialogsView.Z = -10000;

            subscriptionController = AddComponent<SubscriptionController>();
            subscriptionController.DialogsView = dialogsView;
            subscriptionController.SubscriptionButton = buyButton;
            // A non-null label shows the waiting indicator with that text; null hides it.
            subscriptionController.ProgressBarAction = label =>
            {
                if (label != null)
                {
                    ShowWaitingIndicator(label);
                }
                else
                {
                    HideWaitingIndicator();
                }
            };
            subscriptionController.DialogAction = () =>
            {
                // Brings the dialogs in front of their siblings before navigation is rebuilt.
                dialogsView.SetAsLastSibling();
                UpdateNavigationAction?.Invoke();
            };

            startIndicator = Create<UIWaitingIndicatorView>(transform);
            startIndicator.Z = -500f;
            startIndicator.SetTarget(this);

            // Called last, after the button, dialogs view and callbacks are assigned.
            subscriptionController.SetSubscription();
        }

        protected override void Start()
        {
            base.Start();

            // Moves the dialogs view from the bar to the top screen; LayoutChildren sizes it to
            // that screen, so dialogs span the screen instead of the bar.
            dialogsView.Parent = ParentScreen().transform;

            // The id comes from the top screen's name, read through the ScreensController found in
            // the controller's Awake.
            buyButton.GetAnalytics().Init(SubscriptionButtonGaInteractionId(), "TopBar_SubscriptionButton");
        }

        private UIScreen ParentScreen()
        {
            return controller.ScreensController.Top;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            MediaCache.ItemRefreshed -= MediaCache_ItemRefreshed;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Shows activity indicator at bottom of topbar view
        /// </summary>
        public void ShowActivityIndicator()
        {
            activityIndicatorView.StartActivity();
        }
        
        /// <summary>
        /// Hides activity indicator at bottom of topbar view
        /// </summary>
        public void HideActivityIndicator()
        {
            activityIndicatorView.StopActivity();
        }

        /// <summary>
        /// Keeps the URL so later cache refreshes can be matched, and shows what MediaCache.Get
        /// returns now.
        /// </summary>
        public void SetUser(string avatarUrl)
        {
            this.avatarUrl = avatarUrl;

            var data = MediaCache.Get(avatarUrl);
            UpdateUserAvatar(data);

            NeedsLayoutChildren = true;
        }

        public void SetCareer(string imageUrl, int level)
        {
            careerLevelImage.Url = imageUrl;
            UpdateCareerLevelImageColor();

            careerLevelLabel.Text = level.ToString();

            // Badge and level hide together when there is no image URL or the level is -1, the
            // controller's value for no current level; the text is still set.
            var hidden = imageUrl == null || level == -1;

            careerLevelImage.Hidden = hidden;
            careerLevelLabel.Hidden = hidden;

            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Sized first because its right edge sets the breadcrumb's left margin.
            sensorsView.SetPrefferedWidth();
            sensorsView.Height = Height;
            sensorsView.Position = Vector2.zero;

            var right = Width - 32;

            // The avatar image is 40 by 40 only when an icon exists, so no avatar takes no image
            // space.
            userButton.Image.Size = userButton.Icon != null ? new Vector2(40, 40) : new Vector2(0, 0);
            userButton.SetPreferredWidth();
            userButton.CenterY = Height / 2;
            userButton.Right = right;

            right = userButton.Left - 16;

            // Career items are placed only if one is visible; otherwise the buy button follows the
            // user button directly.
            if (!careerLevelLabel.Hidden || !careerLevelImage.Hidden)
            {
                careerLevelLabel.TrimSize();
                careerLevelLabel.CenterY = userButton.CenterY;
                careerLevelLabel.Right = right;

                careerLevelImage.CenterY = userButton.CenterY;
                careerLevelImage.Right = careerLevelLabel.Left;

                right = careerLevelImage.Left - 16;
            }

            buyButton.CenterY = userButton.CenterY;
            buyButton.Right = right;

            var left = sensorsView.Right + 16;
            // Width taken on the right side, up to the buy button when shown, or else up to the
            // career image or, without it, the user button, plus a 16 gap.
            var rightSize = Width - (buyButton.Hidden ? right + 16 : buyButton.Left) + 16;

            // Centred, so both margins use the larger side: e.g. Width 1920, left 516 and
            // rightSize 234 give 1920 - 2 * 516 = 888, spanning 516 to 1404.
            breadCrumbNavigationView.Width = Width - 2 * Mathf.Max(left, rightSize);
            breadCrumbNavigationView.Height = Height;
            breadCrumbNavigationView.Top = 0;
            breadCrumbNavigationView.CenterX = Width / 2;

            shadowView.Width = Width;
            shadowView.Position = new Vector2(0, Height);

            activityIndicatorView.Width = Width;
            activityIndicatorView.Left = 0;
            activityIndicatorView.Bottom = Height;

            dialogsView.Position = Vector2.zero;
            // With the reparenting in Start, this makes the dialogs fill the top screen.
            dialogsView.Size = controller.ScreensController.Top.Size;
        }

        #endregion

        #region Private Methods

        private void UpdateUserAvatar(byte[] data)
        {
            userButton.Icon = PeldaRia.Utils.UIUtils.CreateSprite(data, Vector4.zero);
            // LayoutChildren picks the image size from whether an icon is set, so a layout is
            // flagged.
            NeedsLayoutChildren = true;
        }

        private void UpdateCareerLevelImageColor()
        {
            // A loaded image shows untinted; until then the texture is cleared and tinted with the
            // bar background so the empty slot blends in.
            if (careerLevelImage.IsLoaded)
            {
                careerLevelImage.Color = Color.white;
            }
            else
            {
                careerLevelImage.Texture = null;
                careerLevelImage.Color = BackgroundColor;
            }
        }

        #endregion

        #region Resolvers

        private void MediaCache_ItemRefreshed(object sender, MediaCacheEventArgs e)
        {
            // Other cache items are ignored.
            if (e.Url == avatarUrl)
                UpdateUserAvatar(e.Data);
        }

        #endregion

        public void ShowWaitingIndicator(string progressLabel)
        {
            startIndicator.SetLabel(progressLabel, 0);
        }

        public virtual void ShowWaitingIndicator(UnityAction cancelAction)
        {
            // The cancel button takes focus and the indicator moves in front of its siblings.
            startIndicator.Show(cancelAction);

            startIndicator.cancelButton.ButtonComponent.Select();
            startIndicator.SetAsLastSibling();
        }

        public virtual void HideWaitingIndicator()
        {
            startIndicator.Hide();
        }

        #region Navigation

        public (Node tvButtonNode, Node buyButtonNode, Node profileNode, Node leftNode, bool dialogActive) UpdateNavigation(UINavigation navigation)
        {
            // While a subscription dialog owns navigation, no top bar node is returned and
            // dialogActive is true.
            if (subscriptionController.UpdateDialogNavigation(navigation))
                return (null, null, null, null, true);

            Node buyButtonNode = null;

            if (buyButton != null && buyButton.Active)
                buyButtonNode = navigation.Add(buyButton.ButtonComponent);

            // The buy button node fills all four slots, and is null when the button is missing or
            // inactive.
            return (buyButtonNode, buyButtonNode, buyButtonNode, buyButtonNode, false);
        }

        private string SubscriptionButtonGaInteractionId()
        {
            // Strips every listed word from the top screen's name, e.g. WorkoutScreenDesktop gives
            // Workout_SubscriptionButton.
            return Regex.Replace(ParentScreen().name, "Desktop|Mobile|AppleTv|Screen|Base", "") + "_SubscriptionButton";
        }

        #endregion
    }
}
