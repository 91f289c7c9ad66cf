/*
 * Generic base for menu screens. Initialize builds a desktop title with a close button, a content
 * area with a vertical layout holding top, middle and bottom horizontal rows, and a navigation
 * component. Subclasses add their tiles to the rows, assign Controller and override
 * CreateNavigationMap. In Start, UpdateNavigation rebuilds the map and topology unless navigation
 * is disabled. Closing sends the controller's analytics before the screen closes.
 */
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Common.Navigation;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

namespace Sydenor.UI.Menu
{
    public abstract class MenuScreenBase<TController> : ScreenWithBackground where TController : MenuScreenControllerBase
    {
        /// <summary>
        /// Icon names are resolved under Resources through this format, e.g. "menu-map" becomes
        /// "Images/Icons/menu-map".
        /// </summary>
        protected const string IconsPathFormat = "Images/Icons/{0}";

        protected const string iconEndRide = "menu-end-ride";
        protected const string iconSettings = "menu-inride-settings";
        protected const string iconFindRider = "menu-find-rider";
        protected const string iconStatistics = "menu-statistics";
        protected const string iconSplits = "menu-split";
        protected const string iconMap = "menu-map";
        protected const string iconVideo = "menu-video";

        protected const string iconSensors = "menu-sensors";

        protected const string iconTgBt = "menu-tg-bt";
        protected const string iconTgVolume = "menu-tg-volume";

        protected TitleViewBase title;
        private UIRect content;
        private VerticalLayoutGroup screenLayout;
        private HorizontalLayoutGroup topRowLayout;
        private HorizontalLayoutGroup middleRowLayout;
        private HorizontalLayoutGroup bottomRowLayout;

        /// <summary>
        /// Subclasses assign this; the close action reads Controller.Analytics, so it must be set
        /// before close can be clicked.
        /// </summary>
        public TController Controller { get; protected set; }
        protected UIRect topRow;
        protected UIRect middleRow;
        protected UIRect bottomRow;
        protected UINavigation Navigation;

        public override float ScreenScale => UserSettings.UIScale;

        protected override void Start()
        {
            base.Start();
            UpdateNavigation();
        }

        protected override void Initialize()
        {
            base.Initialize();

            content = UIRect.Create<UIRect>(transform, "content");
            title = UIRect.Create<TitleViewDesktop>(transform);
            title.SetTitle(string.Empty);
            title.CloseButtonAction = () =>
            {
                // Analytics is sent before Close, so counts recorded while the menu was open are
                // flushed first.
                Controller.Analytics.Send();
                Close();
            };

            // Focus starts on close, and subclasses keep it as the navigation default.
            title.CloseButton.ButtonComponent.Select();

            // The rows are children of content in creation order, so the vertical group stacks
            // them top, middle, bottom.
            screenLayout = content.AddComponent<VerticalLayoutGroup>();

            topRow = UIRect.Create<UIRect>(content.transform, "topRow");
            topRowLayout = topRow.AddComponent<HorizontalLayoutGroup>();

            middleRow = UIRect.Create<UIRect>(content.transform, "middleRow");
            middleRowLayout = middleRow.AddComponent<HorizontalLayoutGroup>();

            bottomRow = UIRect.Create<UIRect>(content.transform, "bottomRow");
            bottomRowLayout = bottomRow.AddComponent<HorizontalLayoutGroup>();

            Navigation = AddComponent<UINavigation>();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            title.Width = Width;

            content.Width = Width;
            content.Height = Height;

            // The rows keep their own heights and are centred with 30 between them instead of
            // being stretched to fill content.
            screenLayout.childForceExpandHeight = false;
            screenLayout.spacing = 30f;
            screenLayout.childAlignment = TextAnchor.MiddleCenter;

            SetButtonsRowLayout(topRowLayout);
            SetButtonsRowLayout(middleRowLayout);
            SetButtonsRowLayout(bottomRowLayout);
        }

        /// <summary>
        /// Rows neither size nor stretch their children, so each tile keeps its own fixed size,
        /// with 50 between tiles, centred.
        /// </summary>
        private void SetButtonsRowLayout(HorizontalLayoutGroup row)
        {
            row.childControlHeight = false;
            row.childControlWidth = false;
            row.childForceExpandHeight = false;
            row.childForceExpandWidth = false;
            row.spacing = 50;
            row.childAlignment = TextAnchor.MiddleCenter;
        }

        /// <summary>
        /// The base only clears the map; overrides call it first and then add and link their nodes.
        /// </summary>
        protected virtual void CreateNavigationMap()
        {
            Navigation.Clear();
        }

        protected void UpdateNavigation()
        {
            if (!Navigation.enabled)
            {
                return;
            }

            CreateNavigationMap();
            // Topology is updated only after the map is complete, so the new links all apply
            // together.
            Navigation.UpdateTopology();
        }
    }
}
