/*
 * Lays out avatar setup screens in two columns below the top bar: title, back button and avatar
 * view on the left, and the subclass's content view on the right. In full screen mode the avatar
 * fills the area below the top bar. The title and back button are then replaced by a preview title
 * and a close button. SetFullScreenAvatarView switches control visibility and asks for a layout,
 * and LayoutChildren positions controls for the current mode. Close leaves full screen mode first
 * and closes the screen only when it is not in full screen.
 */
namespace Sydenor.UI.UserProfile.AvatarSetup
{
    public abstract class BaseAvatarSetupScreen : Sydenor.UI.Workout.Common.BaseWorkoutScreen
    {
        public const string CloseButtonPath = "Images/Workouts/Icons/icon-close";

        private PeldaRia.UI.UILabel titleLabel;
        private PeldaRia.UI.UILabel titleFullScreenLabel;
        protected PeldaRia.UI.UIScrollView contentScrollView;
        protected Sydenor.UI.Workout.Common.UIIconButton backButton;
        protected Sydenor.UI.Workout.Common.UIIconButton closeFullScreenButton;
        protected Sydenor.UI.UserProfile.Career.AvatarView avatarView;
        private const int LeftColumnReferenceWidth = 544;
        private const int RightColumnReferenceWidth = 976;
        protected const int AvatarTopInset = 208;
        /// <summary>
        /// Read by Close, LayoutChildren and the subclasses that rebuild navigation.
        /// </summary>
        protected bool isFullScreenAvatarView;

        protected abstract PeldaRia.UI.UIScrollView CreateContentView();

        protected override void Initialize()
        {
            base.Initialize();
            CloseOnEscape = true;
            // Runs before the avatar view, labels and buttons are created, so an override must not
            // touch them.
            contentScrollView = CreateContentView();
            avatarView = PeldaRia.UI.UIRect.Create<Sydenor.UI.UserProfile.Career.AvatarView>(base.transform, null);
            avatarView.name = "avatarView";
            avatarView.ShowAppearanceSettingsButton(false);
            avatarView.KeepAppearanceButtonOffset = true;
            avatarView.ShowFullScreenButton(true);
            avatarView.FullScreenButtonClicked = delegate
            {
                SetFullScreenAvatarView(true);
            };
            titleLabel = Sydenor.UI.Factories.LabelFactory.Create(base.transform, 80, Fonts.Workouts.BarlowCondensed600);
            titleLabel.name = "titleLabel";
            titleLabel.Text = DisplayName;
            titleLabel.Color = Colors.Workouts.White;
            titleLabel.Alignment = UnityEngine.TextAnchor.MiddleLeft;
            titleLabel.HorizontalOverflow = UnityEngine.HorizontalWrapMode.Wrap;
            titleLabel.VerticalOverflow = UnityEngine.VerticalWrapMode.Truncate;
            backButton = Sydenor.UI.Factories.ButtonFactory.CreateIconButton(base.transform, UnityEngine.Resources.Load<UnityEngine.Sprite>(BackButtonPath));
            backButton.name = "backButton";
            backButton.OnClick.AddListener(Close);
            titleFullScreenLabel = Sydenor.UI.Factories.LabelFactory.Create(base.transform, 80, Fonts.Workouts.BarlowCondensed600);
            titleFullScreenLabel.name = "titleFullScreenLabel";
            titleFullScreenLabel.Color = Colors.Workouts.White;
            titleFullScreenLabel.Alignment = UnityEngine.TextAnchor.MiddleLeft;
            titleFullScreenLabel.HorizontalOverflow = UnityEngine.HorizontalWrapMode.Wrap;
            titleFullScreenLabel.VerticalOverflow = UnityEngine.VerticalWrapMode.Truncate;
            titleFullScreenLabel.Text = I18n.Other.Get("avatarPreview").ToUpper();
            titleFullScreenLabel.Hidden = true;
            closeFullScreenButton = Sydenor.UI.Factories.ButtonFactory.CreateIconButton(base.transform, UnityEngine.Resources.Load<UnityEngine.Sprite>(CloseButtonPath));
            closeFullScreenButton.name = "closeFullScreenButton";
            // Close only leaves full screen mode while it is active, so this button returns to the
            // normal layout.
            closeFullScreenButton.OnClick.AddListener(Close);
            closeFullScreenButton.Hidden = true;
        }

        public override void Close()
        {
            if (isFullScreenAvatarView)
            {
                // Closing from full screen goes back to the normal layout instead of leaving the
                // screen.
                SetFullScreenAvatarView(false);
            }
            else
            {
                base.Close();
            }
        }

        public virtual void SetFullScreenAvatarView(bool fullScreen)
        {
            isFullScreenAvatarView = fullScreen;
            if (fullScreen)
            {
                avatarView.BackgroundColor = Colors.Workouts.Background;
                avatarView.ModelViewInsets = new PeldaRia.UI.Insets(0f, 100f, 0f, 0f);
                // These are raised above the other siblings, avatar first, so the title and close
                // button draw on top of the full screen avatar.
                avatarView.SetAsLastSibling();
                titleFullScreenLabel.SetAsLastSibling();
                closeFullScreenButton.SetAsLastSibling();
            }
            else
            {
                avatarView.BackgroundColor = Colors.Workouts.Surface;
                avatarView.ModelViewInsets = PeldaRia.UI.Insets.zero;
            }
            avatarView.ShowFullScreenButton(!fullScreen);
            avatarView.KeepAppearanceButtonOffset = !fullScreen;
            contentScrollView.Hidden = fullScreen;
            backButton.Hidden = fullScreen;
            titleLabel.Hidden = fullScreen;
            closeFullScreenButton.Hidden = !fullScreen;
            titleFullScreenLabel.Hidden = !fullScreen;
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // Everything is placed below the top bar, or from the top edge when there is none.
            float topOffset = ((topBar != null) ? topBar.Bottom : 0f);
            if (isFullScreenAvatarView)
            {
                // The close button takes the back button's place: 80 in from the left, 120 below
                // the top bar.
                closeFullScreenButton.CenterX = 80f;
                closeFullScreenButton.CenterY = topOffset + 120f;
                titleFullScreenLabel.TrimSize();
                titleFullScreenLabel.Width = Width - 320f;
                titleFullScreenLabel.Left = 160f;
                titleFullScreenLabel.CenterY = closeFullScreenButton.CenterY;
                avatarView.Width = Width;
                avatarView.Height = Height - topOffset;
                avatarView.Left = 0f;
                avatarView.Top = topOffset;
            }
            else
            {
                float leftColumnWidth = FromReferenceWidth(544f);
                float rightColumnWidth = FromReferenceWidth(976f);
                backButton.CenterX = 80f;
                backButton.CenterY = topOffset + 120f;
                titleLabel.TrimSize();
                titleLabel.Width = leftColumnWidth;
                titleLabel.Left = 160f;
                titleLabel.CenterY = backButton.CenterY;
                avatarView.Width = leftColumnWidth;
                // Height follows width at a fixed ratio; a width of 544 gives a height of 696.
                avatarView.Height = avatarView.Width / 0.7816092f;
                avatarView.Left = 160f;
                avatarView.Top = topOffset + 208f;
                // The avatar is shortened to keep a 24 margin at the bottom. For example, with
                // Height 900 and topOffset 100, Top is 308 and a 696 height would end at 1004. The
                // height becomes 900 - 308 - 24 = 568.
                if (Height < avatarView.Bottom + 24f)
                {
                    avatarView.Height = Height - avatarView.Top - 24f;
                }
                contentScrollView.Width = rightColumnWidth;
                contentScrollView.Height = Height - topOffset;
                contentScrollView.Top = topOffset;
                // The right column fills the height below the top bar and ends 160 from the right
                // edge.
                contentScrollView.Right = Width - 160f;
            }
        }
    }
}
