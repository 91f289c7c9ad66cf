/*
 * Builds the shared career detail screen: a vertical scroll view holding a back button, title,
 * description, more-info button, current level card, distribution graph, lifetime coins card,
 * timeline heading and career timeline. Awake adds a CareerDetailScreenController, which reads
 * career data and passes it in through the Set methods. SetCareerTimelineData and changes to the
 * timeline items mark the layout dirty. LayoutChildren stacks the rows top to bottom using a
 * running outerHeight, then sizes the scroll content to end 96 units below the timeline.
 * Subclasses can override OnTimelineViewItemsChanged and use the protected views.
 */
using System;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.CareerInfo;
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.Settings;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using Sydenor.UI.UserProfile.Career.Timeline;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.UserProfile.Career
{
    public abstract class CareerDetailScreenBase : BaseWorkoutScreen
    {
        public override string DisplayName => I18n.Other.Get("myCareer");
        
        /// <summary>
        /// Launch icon, used on the more-info button only when an external browser can be opened.
        /// </summary>
        private const string IconPath = "Images/Workouts/Icons/icon-launch";

        /// <summary>
        /// Added in Awake. Initialize binds its RedirectToCareerInfo to the more-info button, so it
        /// must already exist at that point.
        /// </summary>
        private CareerDetailScreenController controller;

        // Views

        private UIScrollView contentScrollView;

        private UILabel titleLabel;

        private UILabel descriptionLabel;

        protected CurrentCareerLevelView CareerLevelView;

        protected CareerDistributionView DistributionView;

        protected LifetimeCoinsView LifetimeCoinsView;

        private UILabel timelineLabel;

        protected UIIconButton BackButton;

        protected UIButton MoreInfoButton;

        protected CareerTimelineView CareerTimelineView;

        protected override void Awake()
        {
            base.Awake();

            controller = AddComponent<CareerDetailScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Escape closes the screen, just as the back button does.
            CloseOnEscape = true;

            contentScrollView = ScrollViewFactory.Create(transform);
            contentScrollView.name = "contentScrollView";
            contentScrollView.Horizontal = false;
            // The vertical scroll bar object is destroyed, so vertical scrolling works without a
            // visible bar.
            Destroy(contentScrollView.VerticalScrollBar.gameObject);

            BackButton = ButtonFactory.CreateIconButton(contentScrollView.Content.transform, Resources.Load<Sprite>(BackButtonPath));
            BackButton.name = "BackButton";
            BackButton.OnClick.AddListener(Close);
            
            titleLabel = LabelFactory.Create(contentScrollView.Content.transform, I18n.Other.Get("myCareer").ToUpper(), 80, Fonts.Workouts.BarlowCondensed600);
            titleLabel.name = "titleLabel";
            titleLabel.Color = Colors.Workouts.White;
            titleLabel.Alignment = TextAnchor.MiddleLeft;
            
            descriptionLabel = LabelFactory.Create(contentScrollView.Content.transform, I18n.Other.Get("careerDescription"), 18, Fonts.Workouts.Roboto400);
            descriptionLabel.name = "descriptionLabel";
            descriptionLabel.Color = Colors.Workouts.Light;
            descriptionLabel.Alignment = TextAnchor.MiddleLeft;
            // With an external browser, the button gets the launch icon and opens the career info
            // page. Otherwise it keeps its label, has no icon and is not interactable.
            if (AppConfig.CanUseExternalBrowser)
            {
                MoreInfoButton = ButtonFactory.Workouts.CreateBlack(contentScrollView.Content.transform, I18n.Other.Get("moreInfoAtSydenor"), Resources.Load<Sprite>(IconPath), ButtonSize.Plain, ButtonFactory.Workouts.ButtonStyle.Plain, IconPosition.Right);
                MoreInfoButton.OnClick.AddListener(controller.RedirectToCareerInfo);
            }
            else
            {
                MoreInfoButton = ButtonFactory.Workouts.CreateBlack(contentScrollView.Content.transform, I18n.Other.Get("moreInfoAtSydenor"), null, ButtonSize.Plain, ButtonFactory.Workouts.ButtonStyle.Plain, IconPosition.Left);
                MoreInfoButton.ButtonComponent.interactable = false;
            }

            MoreInfoButton.name = "MoreInfoButton";
            // The icon is drawn at half its native size before the button sizes itself to its
            // content.
            MoreInfoButton.Image.Size = MoreInfoButton.Image.NativeSize / 2.0f;
            MoreInfoButton.SetPreferredWidth();
            
            CareerLevelView = UIRect.Create<CurrentCareerLevelView>(contentScrollView.Content.transform);
            CareerLevelView.name = "CareerLevelView";
            
            DistributionView = UIRect.Create<CareerDistributionView>(contentScrollView.Content.transform);
            DistributionView.name = "DistributionView";
            
            LifetimeCoinsView = UIRect.Create<LifetimeCoinsView>(contentScrollView.Content.transform);
            LifetimeCoinsView.name = "LifetimeCoinsView";
            
            timelineLabel = LabelFactory.Create(contentScrollView.Content.transform, 16, FontTypeFace.Proportional);
            timelineLabel.name = "timelineLabel";
            timelineLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            timelineLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            timelineLabel.Alignment = TextAnchor.MiddleLeft;
            timelineLabel.Font = Fonts.Workouts.BarlowCondensed500;
            timelineLabel.FontSize = 56.0f;
            timelineLabel.Color = Colors.Workouts.White;
            timelineLabel.Text = I18n.Other.Get("careerTimeline").ToUpper();

            CareerTimelineView = UIRect.Create<CareerTimelineView>(contentScrollView.Content.transform);
            // Timeline item changes go through the virtual hook, so a subclass can react to them
            // as well as the layout.
            CareerTimelineView.ItemsChanged = OnTimelineViewItemsChanged;
        }

        /// <summary>
        /// levelNumber is the 1-based level shown on the card. croppedLevelNum is that level capped
        /// to the distribution length and is used only by the distribution view.
        /// </summary>
        public void SetCareerData(CareerMainLevelData currentMainLevel, int levelNumber, int croppedLevelNum, DateTime? completionDateUtc, int userPointsPercentile)
        {
            CareerLevelView.Set(currentMainLevel.BadgeData.Url,
                                currentMainLevel.Title.ToUpper(),
                                levelNumber,
                                currentMainLevel.GetColor(),
                                completionDateUtc);
            
            DistributionView.SetUserCareerData(croppedLevelNum, currentMainLevel, userPointsPercentile);
        }

        public void SetDistributionGraphData(float[] userLevelDistributionData)
        {
            DistributionView.SetStatisticalData(userLevelDistributionData);
        }

        public void SetLifetimeCoins(int value)
        {
            LifetimeCoinsView.Set(value);
        }

        public void SetCareerTimelineData(CareerManager careerManager)
        {
            CareerTimelineView.SetTimelineData(careerManager);
            // New timeline content changes the timeline's preferred height, so layout must run
            // again to resize the scroll content.
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // Dependent objects will anchor or position themselves with respect to this object.
            
            contentScrollView.Size = new Vector2(Width, Height - topBar.Bottom);
            contentScrollView.Content.Width = Width;
            contentScrollView.Layout(0.5f, 0.0f, 0.5f, 0.0f, 0.0f, topBar.Bottom, 0.0f, 0.0f);

            // outerHeight tracks the bottom of the last row placed in the scroll content. Each new
            // row starts a fixed gap below it.
            var outerHeight = 0.0f;
            
            BackButton.CenterX = 80.0f;
            // The back button is centered 120 units down, and the title and more-info button share
            // its center line.
            BackButton.CenterY = outerHeight + 120.0f;
            
            MoreInfoButton.Right = Width - 160.0f;
            MoreInfoButton.CenterY = BackButton.CenterY;
            
            titleLabel.TrimSize();
            titleLabel.Left = 160.0f;
            titleLabel.CenterY = BackButton.CenterY;

            outerHeight = titleLabel.Bottom;

            // The description wraps at the same reference width used for the level card below it.
            descriptionLabel.TrimSize(FromReferenceWidth(784));
            descriptionLabel.Left = 160.0f;
            descriptionLabel.Top = outerHeight + 48.0f;

            outerHeight = descriptionLabel.Bottom;

            CareerLevelView.Width = FromReferenceWidth(784);
            CareerLevelView.Left = 160.0f;
            CareerLevelView.Top = outerHeight + 48.0f;

            outerHeight = CareerLevelView.Bottom;
            
            // The coins card is right-aligned 160 units from the edge and vertically centered on
            // the level card row.
            LifetimeCoinsView.Width = FromReferenceWidth(240);
            LifetimeCoinsView.CenterY = CareerLevelView.CenterY;
            LifetimeCoinsView.Right = Width - 160.0f;

            DistributionView.Width = FromReferenceWidth(512);
            // The graph is centered in the gap between the level card and the coins card. Example:
            // level card right 944 and coins left 1520 give a center X of 1232.
            DistributionView.CenterX = (CareerLevelView.Right + LifetimeCoinsView.Left) / 2.0f;
            DistributionView.CenterY = CareerLevelView.CenterY;

            // outerHeight is still the level card's bottom here, so the graph and coins card never
            // push the timeline heading down.
            timelineLabel.TrimSize();
            timelineLabel.Position = new Vector2(160.0f, outerHeight + 48.0f);
            
            outerHeight = timelineLabel.Bottom;

            // The timeline spans the width minus 160 on each side and takes its preferred height
            // before the content height is derived from its bottom.
            CareerTimelineView.Width = Width - 160.0f * 2;
            CareerTimelineView.CenterX = Width / 2;
            CareerTimelineView.Top = outerHeight + 40.0f;
            CareerTimelineView.SetPreferredHeight();

            // Leaves a 96-unit margin below the timeline.
            contentScrollView.Content.Height = CareerTimelineView.Bottom + 96.0f;
        }
        
        /// <summary>
        /// The desktop screen extends this to rebuild navigation.
        /// </summary>
        protected virtual void OnTimelineViewItemsChanged()
        {
            NeedsLayoutChildren = true;
        }
    }
}
