/*
 * Builds a floating tutorial step card: a white rounded panel whose height follows the description
 * text, a pointer arrow that can sit on any side, a title, a description, next and skip buttons,
 * and a page indicator. Children made by the base helpers go under the background panel, because
 * GetParent returns it, while the pointer sits beside it on this view. Callers run
 * Initialize(tutorialSteps) to size the indicator, then Set with each step's texts and index, and
 * LayoutPointer to aim the arrow. Set and ViewWidth only mark NeedsLayoutChildren; LayoutChildren
 * later recomputes width and height before placing children.
 */
using UnityEngine;
using PeldaRia.UI;
using Sydenor.UI.Factories;
using static Sydenor.UI.Dashboard.Tutorial.TutorialInfoView;
using Sydenor.UI.RemoteAnalytics;

namespace Sydenor.UI.Dashboard.Tutorial
{
    /// <summary>
    /// Shows a tutorial with info about the Sydenor areas
    /// </summary>
    public class TutorialInfoView : TutorialInfoViewBase
    {
        #region variables

        public enum PointerLocation { Left, Right, Top, Bottom }

        private const string PointerPath = "Images/info_panel_pointer";
        private const int DefaultViewWidth = 314;
        private const int Inset = 18;

        /// <summary>
        /// Starts at 314 and drives both the view width and the description wrap width used in
        /// AdjustHeight.
        /// </summary>
        private int viewWidth = DefaultViewWidth;
        private UIView background;
        private UIImage pointer;

        /// <summary>
        /// The button to skip the tutorial
        /// </summary>
        public UIButton SkipButton { get; private set; }

        /// <summary>
        /// The width of the view
        /// </summary>
        public int ViewWidth
        {
            get => viewWidth;
            set
            {
                // Returning on an equal value avoids triggering another layout pass.
                if (viewWidth == value)
                {
                    return;
                }
                viewWidth = value;
                NeedsLayoutChildren = true;
            }
        }
        #endregion
        #region Methods

        protected override void Initialize()
        {
            base.Initialize();
              
            background = UIRect.Create<UIView>(transform);
            background.name = "background";
            background.SetCornerRadius(16);
            background.BackgroundColor = Colors.White;

            pointer = UIRect.Create<UIImage>(transform);
            pointer.name = "pointer";
            pointer.Sprite = Resources.Load<Sprite>(PointerPath);
            pointer.Size = new Vector2(14, 50);

            CreateTitle();
            CreateDescription();
            CreateNextButton();

            // The skip button is parented to the background like the base-created children, and
            // its analytics read the current page through GetPage when clicked.
            SkipButton = ButtonFactory.Workouts.CreateDashboardTutorialButton(background.transform, I18n.General.Get("skipButton"), Colors.Workouts.White8, Colors.Workouts.Black40, true);
            SkipButton.name = "SkipButton";
            SkipButton.GetAnalytics().Init("Dashboard_TutorialSkip", "TutorialInfoView_SkipButton")
                .WithCurrentPageFnc(GetPage);

            CreatePageControl();
        }

        protected override Transform GetParent()
        {
            return background.transform;
        }

        /// <summary>
        /// Initializes the view
        /// </summary>
        public void Initialize(int tutorialSteps)
        {
            pageControl.PageCount = tutorialSteps;
            pageControl.TrimSize();
        }

        public void Set(string title, string description, int index)
        {
            titleLabel.Text = title;
            descriptionLabel.Text = description;
            // The indicator is made non-interactive, so during the steps it only shows progress.
            pageControl.Interactable = false;
            pageControl.CurrentPage = index;
            // Height is recomputed right away, so code that reads Height before the deferred
            // layout runs already sees the new value; LayoutPointer is one such reader.
            AdjustHeight();
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Layouts the pointer to point at the location
        /// </summary>
        public void LayoutPointer(PointerLocation location)
        {
            pointer.CenterY = Height / 2;
            switch (location)
            {
                case PointerLocation.Top:
                    // Top and Bottom turn the 14 x 50 sprite a quarter turn and set localPosition
                    // directly. After the turn, pointer.Width (14) is its vertical extent and
                    // pointer.Height (50) its horizontal one, and the 2-unit term draws it toward
                    // the card edge.
                    pointer.RectTransform.localRotation = Quaternion.Euler(0, 0, 90 + 180);
                    pointer.RectTransform.localPosition = new Vector3(Width / 2 + pointer.Height / 2, pointer.Width - 2);
                    break;
                case PointerLocation.Bottom:
                    pointer.RectTransform.localRotation = Quaternion.Euler(0, 0, 90);
                    pointer.RectTransform.localPosition = new Vector3(Width / 2 - pointer.Height / 2, -(Height + pointer.Width - 2));
                    break;
                case PointerLocation.Right:
                    // Right mirrors the same sprite with a 180-degree Y rotation instead of
                    // loading another image.
                    pointer.RectTransform.localRotation = Quaternion.Euler(0, 180, 0);
                    pointer.CenterY = Height / 2;
                    pointer.Left = background.Right + pointer.Width - 2;
                    break;
                case PointerLocation.Left:
                default:
                    pointer.RectTransform.localRotation = Quaternion.identity;
                    pointer.CenterY = Height / 2;
                    // Left keeps the sprite as loaded, with its right edge 2 units inside the
                    // background's left edge so the two overlap.
                    pointer.Right = background.Left + 2;
                    break;
            }
        }
        #endregion
        #region InternalMethods

        private void AdjustHeight()
        {
            // The label wraps at ViewWidth - 36, which is 278 at the default width. The fixed 66
            // matches the space above the description (18 inset + 37 title + 11 gap), and 55 is
            // left for the button row below, so a 60-unit description gives a 181-unit card.
            descriptionLabel.TrimSize(ViewWidth - 36);
            Height = descriptionLabel.Height + 66 + 55;
        }

        protected override void LayoutChildren()
        {
            // Width and Height are refreshed first because every placement below reads them.
            Width = ViewWidth;
            AdjustHeight();
            background.Width = ViewWidth;
            background.Height = Height;

            titleLabel.TrimSize(Width - 36);
            titleLabel.Height = 37;
            titleLabel.Position = new Vector2(Inset, Inset);

            descriptionLabel.Left = Inset;
            descriptionLabel.Top = titleLabel.Bottom + 11;

            NextButton.SetPreferredWidth();
            NextButton.Bottom = Height - Inset;
            // Next lines up its right edge with the description's, and Skip sits 11 units to its
            // left on the same bottom line.
            NextButton.Right = descriptionLabel.Right;

            SkipButton.SetPreferredWidth();
            SkipButton.Bottom = NextButton.Bottom;
            SkipButton.Right = NextButton.Left - 11;

            // The literal 18 equals Inset, which keeps the indicator aligned with the title and
            // description.
            pageControl.Left = 18;
            pageControl.CenterY = NextButton.CenterY;

            base.LayoutChildren();
        }
        #endregion
    }
}
