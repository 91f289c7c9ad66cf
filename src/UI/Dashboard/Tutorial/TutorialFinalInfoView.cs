/*
 * Builds the last tutorial card. It is a fixed 552 x 442 panel with rounded corners that masks its
 * children, with a background texture stretched to fill it, a localized title and description, a
 * finish button tagged for analytics, and a page indicator. The base helpers attach every child to
 * this view's own transform, because GetParent returns it. Initialize(steps) then selects the
 * indicator's last page and asks for layout. LayoutChildren places children from the bottom up:
 * the button first, then the description above it, then the title above the description, so each
 * position depends on the one placed before it.
 */
using PeldaRia.UI;
using UnityEngine;
using Sydenor.UI.RemoteAnalytics;

namespace Sydenor.UI.Dashboard.Tutorial
{
    /// <summary>
    /// Shows a tutorial with info about the Sydenor areas
    /// </summary>
    public class TutorialFinalInfoView : TutorialInfoViewBase
    {
        #region variables

        private static readonly Vector2 ViewSize = new Vector2(552, 442);

        private const string BackgroundImagePath = "Images/Backgrounds/dashboard_tutorial_background";
        private const float Inset = 18;

        private UIRawImage background;

        #endregion
        #region Methods

        protected override void Initialize()
        {
            base.Initialize();

            Size = ViewSize;
            MaskChildren = true;
            SetCornerRadius(16);

            background = UIRect.Create<UIRawImage>(transform);
            background.name = "background";
            background.Texture = Resources.Load<Texture>(BackgroundImagePath);

            CreateTitle();
            titleLabel.Text = I18n.Dashboard.Get("tutorialFinalStepTitle");

            CreateDescription();
            descriptionLabel.Text = I18n.Dashboard.Get("tutorialFinalStepDescription");

            CreateNextButton();
            NextButton.Text = I18n.Dashboard.Get("tutorialFinishButton");
            NextButton.GetAnalytics().Init("Dashboard_FinishTutorial", "TutorialFinalInfoView_FinishTutorialButton");

            CreatePageControl();
        }

        protected override Transform GetParent()
        {
            return transform;
        }

        /// <summary>
        /// Initializes the view
        /// </summary>
        public void Initialize(int steps)
        {
            pageControl.PageCount = steps;
            // This selects steps - 1, the last index when pages count from zero; for example,
            // steps = 5 highlights page 4.
            pageControl.CurrentPage = steps - 1;
            NeedsLayoutChildren = true;
        }
        #endregion
        #region InternalMethods

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            UIUtils.SetImageSizeToFill(background, Width, Height);

            NextButton.SetPreferredWidth();
            NextButton.Right = Width - Inset;
            NextButton.Bottom = Height - Inset;

            // Subtracting 36 leaves the 18-unit Inset on both sides, so at the fixed 552 width
            // both labels wrap at 516.
            descriptionLabel.TrimSize(Width - 36);
            descriptionLabel.CenterX = Width / 2;
            descriptionLabel.Bottom = NextButton.Top - Inset;

            titleLabel.TrimSize(Width - 36);
            titleLabel.CenterX = Width / 2;
            // The 11-unit gap sits between title and description, so the title's position depends
            // on the description height that TrimSize computed above.
            titleLabel.Bottom = descriptionLabel.Top - 11;

            pageControl.TrimSize();
            pageControl.Left = Inset;
            pageControl.CenterY = NextButton.CenterY;
        }
        #endregion
    }
}
