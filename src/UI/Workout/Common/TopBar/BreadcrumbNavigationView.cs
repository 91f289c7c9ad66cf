/*
 * Builds the top bar's breadcrumb trail from the list of displayed screens and lays it out
 * horizontally. CreateNavigation destroys and rebuilds all items each time: a home icon button for
 * the first screen, then a separator and an uppercase label for each later screen, with inactive
 * labels made clickable. In TopMost mode it shows only the active screen's name as a single
 * centred title instead. Clicks are routed to the controller component that Awake attaches, which
 * pops the screen stack back to the chosen screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.Common.TopBar
{
    public class BreadcrumbNavigationView : UIRect
    {
        private const int ItemsSpacing = 24;
        private const int LabelHeight = 50;

        private const string ItemsSeparatorPath = "Images/Workouts/Icons/icon-breadcrumb-separator";
        private const string HomeIconPath = "Images/Workouts/Icons/icon-home";

        /// <summary>
        /// Holds every child created by CreateNavigation, so these can be destroyed on the next
        /// rebuild and passed to the horizontal layout.
        /// </summary>
        private readonly List<UIRect> navigationItems = new List<UIRect>();

        private BreadcrumbNavigationViewController controller;
        
        /// <summary>
        /// This value is kept between calls: if the active screen is not a BaseWorkoutScreen, the
        /// previous mode stays in force.
        /// </summary>
        private BreadCrumbNavigationMode navigationMode;

        protected override void Awake()
        {
            base.Awake();

            controller = this.AddComponent<BreadcrumbNavigationViewController>();
        }

        public void CreateNavigation(IEnumerable<BaseScreen> displayedScreens)
        {
            // Items are destroyed before the list is cleared; otherwise the old objects would stay
            // as children and no longer be tracked.
            DestroyNavigationItems();

            navigationItems.Clear();

            // Only the first active screen decides the mode, and the cast yields null for any
            // other screen type.
            var workoutScreen = displayedScreens.FirstOrDefault((s) => s.Active) as BaseWorkoutScreen;
            navigationMode = workoutScreen != null ? workoutScreen.BreadCrumbNavigationMode : navigationMode;

            if (navigationMode == BreadCrumbNavigationMode.TopMost)
            {
                navigationItems.Add(CreateNavigationLabel(workoutScreen.DisplayName, true));
                return;
            }
            
            // The first screen in the sequence is treated as the root, and an empty sequence
            // leaves the bar with no items.
            var homeScreen = displayedScreens.FirstOrDefault();
            if (homeScreen == null)
            {
                return;
            }

            navigationItems.Add(CreateHomeButton(homeScreen));

            foreach (var screen in displayedScreens.Skip(1))
            {
                // The home button is already in the list at this point, so every later screen gets
                // a separator in front of it.
                if (navigationItems.Count > 0)
                    navigationItems.Add(CreateNavigationSeparator());

                var navigationItem = CreateNavigationLabel(screen.DisplayName, screen.Active);
                // The current screen's label gets no button, so only the other screens in the
                // trail can be navigated to.
                if (!screen.Active)
                {
                    navigationItem.AddComponent<Button>().onClick.AddListener(() =>
                    {
                        controller.NavigateTo(screen);
                    });
                    navigationItem.AddComponent<Sydenor.UI.Common.MouseOverPointer>();
                }
                navigationItems.Add(navigationItem);
            }
        }

        private void DestroyNavigationItems()
        {
            foreach (var item in navigationItems)
            {
                Destroy(item.gameObject);
            }
        }

        private UIButton CreateHomeButton(BaseScreen homeScreen)
        {
            var button = ButtonFactory.CreateIconButton(transform, Resources.Load<Sprite>(HomeIconPath));
            button.OnClick.AddListener(() =>
            {
                controller.NavigateTo(homeScreen);
            });

            return button;
        }

        private UILabel CreateNavigationLabel(string screenName, bool active)
        {
            var label = LabelFactory.Create(transform, 40, Fonts.Workouts.BarlowCondensed400);

            label.Text = screenName.ToUpper();
            // Lets the label receive pointer events, so the Button added to inactive labels can be
            // clicked.
            label.TextComponent.raycastTarget = true;
            label.Color = active ? Colors.Workouts.Jonquil : Colors.Workouts.White;                        

            return label;
        }

        private UIImage CreateNavigationSeparator()
        {
            var navigationSeparator = Create<UIImage>(transform);
            navigationSeparator.Sprite = Resources.Load<Sprite>(ItemsSeparatorPath);
            // The separator is shown at half its sprite's native size.
            navigationSeparator.Size = navigationSeparator.NativeSize / 2;

            return navigationSeparator;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // TopMost shows a single title that wraps within the view's width, is cut at the fixed
            // 50-pixel height and is centred in the view.
            if (navigationMode == BreadCrumbNavigationMode.TopMost)
            {
                var title = navigationItems.FirstOrDefault();
                if (title == null)
                {
                    return;
                }

                var label = title as UILabel;
                if (label != null)
                {
                    label.VerticalOverflow = VerticalWrapMode.Truncate;
                    label.HorizontalOverflow = HorizontalWrapMode.Wrap;
                    label.TrimSize(Width);
                    label.Height = LabelHeight;
                    label.Center = Size / 2;
                }
                return;
            }
            
            // Labels are sized to their text first, so the horizontal layout can place items by
            // their widths with 24 pixels between them.
            foreach (var item in navigationItems)
            {
                if (item is UILabel)
                {
                    ((UILabel)item).TrimSize();
                }
            }

            HorizontalLayout.LayoutGroup(navigationItems, new Rect(0, 0, Width, Height), ItemsSpacing);
        }
    }
}
