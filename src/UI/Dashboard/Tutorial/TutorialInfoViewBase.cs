/*
 * Shared base for the tutorial cards. It holds the title and description labels, the page
 * indicator and the Next button, and provides helpers that create them with common fonts, colors
 * and analytics. Every helper asks the subclass's GetParent for the transform to attach to, so
 * each subclass decides whether children sit on the view itself or on an inner panel. The Next
 * button's analytics read the page through GetPage, so the page control must exist before that
 * button is clicked.
 */
using PeldaRia.UI;
using PeldaRia.UI.PageView;
using Sydenor.UI.Factories;
using Sydenor.UI.RemoteAnalytics;
using UnityEngine;

namespace Sydenor.UI.Dashboard.Tutorial
{
    /// <summary>
    /// Shows a tutorial with info about the Sydenor areas
    /// </summary>
    public abstract class TutorialInfoViewBase : UIView
    {
        #region variables

        protected UILabel titleLabel;
        protected UILabel descriptionLabel;
        protected UIPageControl pageControl;

        /// <summary>
        /// Every Create helper calls this, so it must return a transform that already exists at
        /// that point; the info view builds its background first for this reason.
        /// </summary>
        protected abstract Transform GetParent();

        /// <summary>
        /// the Next button to go to the next <see cref="TutorialInfoView"/>
        /// </summary>
        public UIButton NextButton { get; private set; }

        /// <summary>
        /// The <see cref="descriptionLabel.FontSize"/>
        /// </summary>
        public float DescriptionFontSize
        {
            // The getter returns 0 before CreateDescription has run, while the setter reads
            // descriptionLabel directly, so setting this requires the label to exist.
            get => descriptionLabel == null ? 0 : descriptionLabel.FontSize;
            set
            {
                if (value == descriptionLabel.FontSize)
                {
                    return;
                }
                descriptionLabel.FontSize = value;
                NeedsLayoutChildren = true;
            }
        }



        #endregion

        protected void CreateTitle()
        {
            titleLabel = LabelFactory.Create(GetParent(), 36, Fonts.WorkSansBlack);
            titleLabel.name = "titleLabel";
            titleLabel.EnableAutoSizing = true;
            titleLabel.FontSizeMax = 36;
            titleLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            titleLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            titleLabel.Alignment = TextAnchor.UpperLeft;
            titleLabel.Color = Colors.RealBlack;
        }

        protected void CreateDescription()
        {
            // (int)28 / 2 evaluates to 14, the description's font size.
            descriptionLabel = LabelFactory.Create(GetParent(), (int)28 / 2, Fonts.WorkSansBlack);
            descriptionLabel.name = "descriptionLabel";
            descriptionLabel.Alignment = TextAnchor.UpperLeft;
            descriptionLabel.Color = Colors.RealBlack72;
        }

        protected void CreateNextButton()
        {
            // Every subclass gets the same localized next label and analytics tag; the final view
            // replaces both after this call.
            NextButton = ButtonFactory.Workouts.CreateDashboardTutorialButton(GetParent(), I18n.General.Get("nextButton"), Colors.Workouts.Malachite, Colors.Workouts.Black, false);
            NextButton.name = "NextButton";
            NextButton.GetAnalytics().Init("Dashboard_TutorialNext", "TutorialInfoViewBase_NextButton")
                .WithCurrentPageFnc(GetPage);
        }

        protected string GetPage()
        {
            // The page is read when the button is clicked, so analytics get the page shown at that
            // moment, as text such as "3".
            return pageControl.CurrentPage.ToString();
        }

        protected void CreatePageControl()
        {
            pageControl = UIRect.Create<UIPageControl>(GetParent());
            pageControl.name = "pageControl";
            pageControl.IndicatorSize = 7;
            pageControl.ActiveColor = Colors.Workouts.Malachite;
            pageControl.InactiveColor = Colors.Workouts.Light;
        }
    }
}
