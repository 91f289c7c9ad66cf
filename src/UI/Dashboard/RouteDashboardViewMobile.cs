/*
 * Shows the mobile route dashboard as one horizontally scrolling strip of tiles: route detail,
 * upcoming events, challenges and recommended routes, spaced 40 units apart inside a single scroll
 * view's content. A preview strip sits under the scroll view and follows the content offset
 * whenever the scroll position changes. UpdateView starts a coroutine that shows the preview only
 * when challenges or recommended routes have visible children. LayoutChildren sizes the scroll
 * view from the parent with fixed margins, sets the content fitter to MinSize, and switches it to
 * PreferredSize one frame later.
 */
using PeldaRia.UI;
using Sydenor.UI.Dashboard.Challenge;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard
{
	public class RouteDashboardViewMobile : RouteDashboardViewBase
	{
		private UIScrollView scrollView;

		private ContentSizeFitter contentSizeFitter;

		private RouteDashboardMobilePreview dashboardTilePreview;

		protected override void Initialize()
		{
			base.Initialize();
			scrollView = UIRect.Create<UIScrollView>(base.transform);
			scrollView.Vertical = false;
			scrollView.Viewport.SetCornerRadius(16f);
			// Each scroll change passes the viewport width and the content's x offset to the
			// preview, so its frame tracks what is visible.
			scrollView.OnValueChanged.AddListener(delegate
			{
				dashboardTilePreview.UpdateFramePosition(scrollView.Width, scrollView.Content.Position.x);
			});
			// The built-in horizontal scrollbar is removed; the scroll position is shown only
			// through the preview driven by the listener above.
			Object.Destroy(scrollView.HorizontalScrollBar.gameObject);
			HorizontalLayoutGroup horizontalLayoutGroup = scrollView.Content.AddComponent<HorizontalLayoutGroup>();
			contentSizeFitter = scrollView.Content.AddComponent<ContentSizeFitter>();
			horizontalLayoutGroup.spacing = 40f;
			// The layout group only places children side by side; each tile keeps the size it sets
			// itself, such as 447 wide.
			horizontalLayoutGroup.childControlWidth = false;
			horizontalLayoutGroup.childControlHeight = false;
			horizontalLayoutGroup.childForceExpandWidth = false;
			horizontalLayoutGroup.childForceExpandHeight = false;
			// Creation order gives the sibling order: route detail, upcoming events, challenges,
			// then recommended routes.
			CreateRouteDetailView();
			CreateUpcomingEventsView();
			ChallengesView = UIRect.Create<ChallengesViewMobile>(scrollView.Content.transform);
			RecommendedRoutesView = UIRect.Create<RecommendedRoutes.RecommendedRoutesViewMobile>(scrollView.Content.transform);
			// The preview is parented to this view rather than to the scroll content, so it stays
			// still while the tiles scroll; it is hidden until UpdatePreview decides to show it.
			dashboardTilePreview = UIRect.Create<RouteDashboardMobilePreview>(base.transform);
			dashboardTilePreview.Active = false;
		}

		public void ResetScroll()
		{
			scrollView.ContentOffsetX = 0f;
		}

		protected override void CreateRouteDetailView()
		{
			// The full route detail tile is used when there is no trial or the running profile is
			// active; any other case gets the trial variant.
			if (!Controller.HasTrial || Controller.CurrentSportProfile == Sydenor.Backend.User.Settings.SportProfile.Running)
			{
				RouteDetailView = UIRect.Create<RouteDetail.RouteDetailViewMobile>(scrollView.Content.transform);
				RouteDetailView.Size = new Vector2(447f, 230f);
				Controller.RouteDetailController = RouteDetailView.Controller;
			}
			else
			{
				CreateRouteDetailTrialView(scrollView.Content.transform);
			}
			// Forces the route detail tile to the far left, whichever branch created it.
			RouteDetailView.SetAsFirstSibling();
		}

		protected override void CreateChallengesView()
		{
			ChallengesView = UIRect.Create<ChallengesViewMobile>(scrollView.Content.transform);
			NeedsLayoutChildren = true;
			// Index 2 places challenges after route detail and upcoming events.
			ChallengesView.transform.SetSiblingIndex(2);
		}

		protected override void CreateUpcomingEventsView()
		{
			base.CreateUpcomingEventsView();
			UpcomingEventsView.Size = new Vector2(447f, 262f);
			UpcomingEventsView.Parent = scrollView.Content.transform;
		}

		public System.Collections.IEnumerator UpdatePreview()
		{
			// The preview is hidden only when both the challenges and the recommended routes are
			// empty or inactive; if either has content, it is shown.
			if (ChallengesView.transform.childCount == 0 || !ChallengesView.Active)
			{
				if (RecommendedRoutesView.transform.childCount == 0 || !RecommendedRoutesView.Active)
				{
					dashboardTilePreview.Active = false;
					yield break;
				}
			}
			// Waits one frame before reading the scroll view and content widths, giving layout a
			// frame to apply.
			yield return null;
			dashboardTilePreview.Active = true;
			// The count is the two fixed tiles plus the children of both lists; for example, 3
			// challenges and 4 routes give 9.
			dashboardTilePreview.Set(2 + ChallengesView.transform.childCount + RecommendedRoutesView.transform.childCount, scrollView.Width, scrollView.Content.Width);
		}

		public override void UpdateView()
		{
			base.UpdateView();
			StartCoroutine(UpdatePreview());
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.MinSize;
			Size = ParentSize;
			Layout();
			// The margins are 45 on each side and 134 top and bottom; a 1080×1920 parent gives a
			// 990×1652 scroll area spanning x 45–1035.
			scrollView.Width = Width - 90f;
			scrollView.Height = Height - 268f;
			scrollView.Left = 45f;
			scrollView.Right = Width - 45f;
			scrollView.Top = 134f;
			scrollView.Bottom = Height - 134f;
			dashboardTilePreview.CenterX = scrollView.CenterX;
			// The preview overlaps the scroll view's bottom edge by 10 units.
			dashboardTilePreview.Top = scrollView.Bottom - 10f;
			StartCoroutine(LayoutInNextFrame());
			dashboardTilePreview.UpdateFramePosition(scrollView.Width, scrollView.Content.Position.x);
		}

		private System.Collections.IEnumerator LayoutInNextFrame()
		{
			yield return null;
			contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
		}
	}
}
