/*
 * Shows an activity's Strava live segment results, with content that depends on the account
 * connection type. With no connection or an error it shows a message and possibly a connect
 * button. A common connection adds a notice under the title and limited rows, and a premium
 * connection shows the rows alone. SetData stores the status, creates one row view per result
 * linked to a shared header, and reveals the children that fit the status. LayoutChildren
 * positions the children by status, stacks the rows under the header, computes the card height and
 * flags the parent screen for layout. ParentScreen must therefore be assigned before the first
 * layout pass.
 */
using System;
using System.Collections.Generic;
using AiUnity.Common.Extensions;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Settings;
using Sydenor.UI.Factories;
using Sydenor.UI.Training.LiveSegment;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Activity.LiveSegments
{
    public class ActivityLiveSegmentsView : UIView
    {
        /// <summary>
        /// Kept unlocalized and prefixed to the localized title.
        /// </summary>
        private const string StravaText = "STRAVA";

        /// <summary>
        /// The width is fixed here, and the height is computed on every layout pass.
        /// </summary>
        private const int ViewWidth = 915;
        
        public UILabel TitleLabel { get; private set; }
        
        public UILabel UnderTitleLabel { get; private set; }
        
        public UILabel NotConnectedStravaLabel { get; private set; }
        
        public UIButton ConnectStravaAccountButton { get; private set; }

        public ActivityLiveSegmentsListHeaderView LiveSegmentsHeaderView { get; private set; }

        public Selectable SelectableComponent { get; private set; }
        
        /// <summary>
        /// Can only be set from outside. Both layout paths set its NeedsLayoutChildren, because a
        /// change in this card's height moves whatever the parent screen places around it.
        /// </summary>
        public UIScreen ParentScreen { private get; set; }
        
        public ICollection<ActivityLiveSegmentView> LiveSegmentsViews { get; private set; }

        public bool HasSegmentsToShow { get; private set; }

        private LiveSegmentConnectionType currentConnectionStatus;

        /// <summary>
        /// Passed to the header and every row, so a common connection renders the restricted
        /// columns.
        /// </summary>
        public bool LimitedView => currentConnectionStatus == LiveSegmentConnectionType.Common;

        /// <summary>
        /// True for both None and Error, which share the same message, visibility and layout.
        /// </summary>
        public bool NoDataView => currentConnectionStatus == LiveSegmentConnectionType.None || currentConnectionStatus == LiveSegmentConnectionType.Error;

        protected override void Initialize()
        {
            base.Initialize();

            Width = ViewWidth;

            BackgroundColor = Colors.DarkGray;
            SetCornerRadius(16);

            TitleLabel = LabelFactory.Create(transform, 25, Fonts.WorkSansBlack);
            TitleLabel.name = nameof(TitleLabel);
            TitleLabel.Color = Colors.White;
            TitleLabel.Alignment = TextAnchor.MiddleLeft;
            TitleLabel.Text = ($"{StravaText} {I18n.Other.Get("liveSegments")}");

            UnderTitleLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
            UnderTitleLabel.name = nameof(UnderTitleLabel);
            UnderTitleLabel.Color = Colors.Workouts.Light;
            UnderTitleLabel.Alignment = TextAnchor.MiddleLeft;
            UnderTitleLabel.Text = I18n.Other.Get("connectStravaPremiumAccountInfoLabel");
            UnderTitleLabel.Hidden = true;
            
            NotConnectedStravaLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBold);
            NotConnectedStravaLabel.name = nameof(NotConnectedStravaLabel);
            NotConnectedStravaLabel.Color = Colors.Workouts.Light;
            NotConnectedStravaLabel.Alignment = TextAnchor.UpperCenter;
            NotConnectedStravaLabel.Text = I18n.Other.Get("connectStravaAccountInfoLabel");
            NotConnectedStravaLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            NotConnectedStravaLabel.Hidden = true;

            ConnectStravaAccountButton = ButtonFactory.CreateGreen(transform, I18n.Other.Get("connectStravaAccountButton"));
            ConnectStravaAccountButton.name = nameof(ConnectStravaAccountButton);
            ConnectStravaAccountButton.Hidden = true;
            
            LiveSegmentsHeaderView = Create<ActivityLiveSegmentsListHeaderView>(transform);
            LiveSegmentsHeaderView.name = nameof(LiveSegmentsHeaderView);
            
            LiveSegmentsViews = new List<ActivityLiveSegmentView>();
            
            SelectableComponent = AddComponent<Selectable>();
        }

        /// <summary>
        /// Returns at once on null results, keeping whatever state the view already had. The status
        /// is stored before anything else because NoDataView and LimitedView read it.
        /// </summary>
        public void SetData(ActivityLiveSegmentResultsData liveSegmentsResults, int segmentsOnRoute, UnitSystem unitSystem, Action showConnectedApps)
        {
            if (liveSegmentsResults == null)
            {
                return;
            }
            
            currentConnectionStatus = liveSegmentsResults.ConnectionType;
            var results = liveSegmentsResults.LiveSegments;

            // Without a connection this reports whether the route has segments, so the section can
            // still prompt the user to connect. For example, status None with 3 segments on the
            // route gives true even with no results. When connected, it depends only on the result
            // count.
            HasSegmentsToShow = NoDataView ? segmentsOnRoute > 0 : results != null && results.Count > 0;  
            
            // Empty or missing results skip the rows. Listeners are removed before adding the new
            // one, so repeated calls leave a single handler. The ?. lets a null callback make the
            // click do nothing.
            if (results.IsNullOrEmpty())
            {
                SetChildrenVisibility(currentConnectionStatus);
                ConnectStravaAccountButton.OnClick.RemoveAllListeners();
                ConnectStravaAccountButton.OnClick.AddListener(() =>
                {
                    showConnectedApps?.Invoke();
                });
                
                NeedsLayoutChildren = true;
                return;
            }

            // The gender shown in the header is taken from the first result only.
            LiveSegmentsHeaderView.Set(results[0].RiderGender, LimitedView);

            // One row is created per result. Each row keeps a reference to the shared header.
            foreach(var liveSegment in results)
            {
                var liveSegmentView = Create<ActivityLiveSegmentView>(transform);
                
                liveSegmentView.Header = LiveSegmentsHeaderView;
                liveSegmentView.Set(liveSegment, unitSystem, LimitedView);
                
                LiveSegmentsViews.Add(liveSegmentView);
            }

            SetChildrenVisibility(currentConnectionStatus);
            
            NeedsLayoutChildren = true;
        }
        
        /// <summary>
        /// Only reveals views. Premium leaves the defaults from Initialize, so the message, button
        /// and under-title notice stay hidden. The connect button appears only when
        /// AppConfig.CanUseExternalBrowser is true.
        /// </summary>
        private void SetChildrenVisibility(LiveSegmentConnectionType connection)
        {
            switch (connection)
            {
                case LiveSegmentConnectionType.None:
                case LiveSegmentConnectionType.Error:
                    LiveSegmentsHeaderView.Hidden = true;
                    NotConnectedStravaLabel.Hidden = false;

                    if (AppConfig.CanUseExternalBrowser)
                    {
                        ConnectStravaAccountButton.Hidden = false;
                    }
                    break;
                case LiveSegmentConnectionType.Common:
                    UnderTitleLabel.Hidden = false;
                    break;
            }
        }

        /// <summary>
        /// The title is fixed at 15 by 20, and the header spans the full width. None and Error
        /// return early because LayoutChildrenNotConnected sets its own height.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            TitleLabel.TrimSize();
            TitleLabel.Left = 15;
            TitleLabel.Top = 20;

            LiveSegmentsHeaderView.Width = Width;
            LiveSegmentsHeaderView.CenterX = Width / 2;

            switch (currentConnectionStatus)
            {
                case LiveSegmentConnectionType.None:
                case LiveSegmentConnectionType.Error:
                    LayoutChildrenNotConnected();
                    return;
                
                case LiveSegmentConnectionType.Common:
                    LayoutChildrenConnected();
                    break;
                
                case LiveSegmentConnectionType.Premium:
                    LayoutChildrenConnectedPremium();
                    break;
            }

            // The rows start 5 below the header. The premium and common helpers above must already
            // have set the header's Top.
            var position = new Vector2(LiveSegmentsHeaderView.Left, LiveSegmentsHeaderView.Bottom + 5f);
            GridLayout.LayoutGroup(LiveSegmentsViews, position, 0, 0, 1);

            // Assumes rows 50 tall. For example, with the header bottom at 100 and four rows, the
            // height is 105 + 200 = 305.
            Height = position.y + LiveSegmentsViews.Count * 50;
            
            ParentScreen.NeedsLayoutChildren = true;
        }

        private void LayoutChildrenConnectedPremium()
        {
            LiveSegmentsHeaderView.Top = TitleLabel.Bottom + 20;
        }

        /// <summary>
        /// The notice sits 10 below the title and the header 20 below the notice. In the premium
        /// layout, the header sits 20 below the title instead.
        /// </summary>
        private void LayoutChildrenConnected()
        {
            UnderTitleLabel.TrimSize();
            UnderTitleLabel.Left = TitleLabel.Left;
            UnderTitleLabel.Top = TitleLabel.Bottom + 10f;
            
            LiveSegmentsHeaderView.Top = UnderTitleLabel.Bottom + 20f;
        }

        /// <summary>
        /// The message is trimmed to half the width plus 35 and centred, which on the 915-wide card
        /// is 492.5 wide around x 457.5. It sits 40 below the title. The button is pinned 10 from
        /// the top and the right edge. The height ends 60 below the message.
        /// </summary>
        private void LayoutChildrenNotConnected()
        {
            var halfWidth = Width / 2f;
            
            NotConnectedStravaLabel.TrimSize(halfWidth + 35);
            NotConnectedStravaLabel.CenterX = halfWidth;
            NotConnectedStravaLabel.Top = TitleLabel.Bottom + 40;
            
            ConnectStravaAccountButton.Top = 10;
            ConnectStravaAccountButton.Right = Width - 10;
            ConnectStravaAccountButton.SetPreferredWidth();

            Height = NotConnectedStravaLabel.Bottom + 60f;
            
            ParentScreen.NeedsLayoutChildren = true;
        }
    }
}
