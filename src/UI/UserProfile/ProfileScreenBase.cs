/*
 * Builds the profile screen from two columns: on the left a back button, a name title and an
 * avatar, and on the right a vertical scroll view with points, friends, career, achievements and
 * settings views. The ProfileScreenController added in Awake feeds data in through the public
 * setters, and the click and detail actions wired in Initialize call back into it. The avatar and
 * scroll content are hidden while a loading indicator or the career error view exists. When the
 * screen is too short for the avatar, LayoutChildren moves the left column into the scroll
 * content.
 */
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.Challenge;
using Sydenor.UI.UserProfile;
using Sydenor.UI.UserProfile.Career;
using Sydenor.UI.UserProfile.Career.Achievement;
using Sydenor.UI.UserProfile.Info;
using Sydenor.UI.UserProfile.Settings;
using Sydenor.UI.Workout.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using TMPro;
using Sydenor.Backend.Career.CareerInfo;

namespace Sydenor.UI.UserProfile {

	public class ProfileScreenBase : BaseWorkoutScreen {

		/// <summary>
		/// Column widths in reference units; LayoutChildren converts them with FromReferenceWidth
		/// before sizing the avatar, title and right-hand views.
		/// </summary>
		private const int LeftColumnReferenceWidth = 544;
		private const int RightColumnReferenceWidth = 976;

		protected UIScrollView ContentScrollView;
		protected UIIconButton BackButton;

		protected AvatarView AvatarView;
		protected CareerView CareerView;
		protected AchievementsView AchievementsView;
		protected SettingsView SettingsView;
		protected ErrorView CareerErrorView;

		private UILabel titleLabel;
		private SydenorPointsInfoView sydenorPointsInfoView;
		private LabelInfoView friendsInfoView;
		private ProfileScreenController controller;

		public override string DisplayName {
			get { return I18n.Other.Get("profileTitle").ToUpper(); }
		}

		protected override void Awake() {
			base.Awake();

			// The controller's Awake finds this screen with GetComponent on the same object, and
			// the lambdas set in Initialize call into this field.
			controller = AddComponent<ProfileScreenController>();
		}

		protected override void Initialize() {
			base.Initialize();

			CloseOnEscape = true;

			BackButton = ButtonFactory.CreateIconButton(transform, UnityEngine.Resources.Load<UnityEngine.Sprite>(BackButtonPath));
			BackButton.name = "BackButton";
			BackButton.OnClick.AddListener(Close);

			titleLabel = LabelFactory.Create(transform, 80, Fonts.Workouts.BarlowCondensed600);
			titleLabel.name = "titleLabel";
			titleLabel.Color = Colors.Workouts.White;
			titleLabel.EnableWordWrapping = false;
			titleLabel.OverflowMode = TextOverflowModes.Truncate;
			titleLabel.HorizontalAlignment = HorizontalAlignmentOptions.Left;
			titleLabel.VerticalAlignment = VerticalAlignmentOptions.Middle;

			AvatarView = Create<AvatarView>(transform);
			AvatarView.AppearanceSettingsButtonClicked = () => controller.ShowAppearanceSettings();

			ContentScrollView = ScrollViewFactory.Create(transform);
			ContentScrollView.name = "ContentScrollView";
			ContentScrollView.Horizontal = false;
			Destroy(ContentScrollView.VerticalScrollBar.gameObject);

			sydenorPointsInfoView = Create<SydenorPointsInfoView>(ContentScrollView.Content.transform);
			sydenorPointsInfoView.SetTitle(I18n.Other.Get("lifetimeCoins"));

			friendsInfoView = Create<LabelInfoView>(ContentScrollView.Content.transform, "friendsInfoView");
			friendsInfoView.SetTitle(I18n.Other.Get("profileFriends"));
			// Starts hidden and nothing in this class shows it, so CheckContentHeight in
			// LayoutChildren skips it; SetFriends only changes its value.
			friendsInfoView.Hidden = true;

			CareerView = Create<CareerView>(ContentScrollView.Content.transform);
			CareerView.CareerDetailAction = () => controller.ShowCareerDetail();

			AchievementsView = Create<AchievementsView>(ContentScrollView.Content.transform);
			AchievementsView.ShowAllButton.OnClick.AddListener(() => controller.ShowAchievementsDetail());

			SettingsView = Create<SettingsView>(ContentScrollView.Content.transform);
		}

		public void SetUserName(string userName) {
			titleLabel.Text = userName;
			// A new name changes the label's trimmed size, so a relayout is requested.
			NeedsLayoutChildren = true;
		}

		public void SetSydenorPoints(int points) {
			sydenorPointsInfoView.SetSydenorPoints(points);
		}

		public void SetCareer(CareerInfoData careerInfo, CareerLevelData currentLevel, CareerLevelData nextLevel, CareerMainLevelData currentMainLevel, CareerMainLevelData nextMainLevel, float careerProgress) {
			// Missing info, current level or current main level replaces the career content with
			// the error view; the controller passes all nulls when loading ended without data.
			if (careerInfo == null || currentLevel == null || currentMainLevel == null) {
				ShowCareerErrorView();
				return;
			}

			HideCareerErrorView();

			SetSydenorPoints(careerInfo.SydenorPointsOverall);
			CareerView.SetCurrentLevelImage(currentLevel.BadgeData.Url);
			CareerView.SetCurrentMainLevelImage(currentMainLevel.BadgeData.Url);
			CareerView.SetCurrentMainLevelName(currentMainLevel.Title.ToUpper());
			CareerView.SetCurrentMainLevelSydenorPoints(currentMainLevel.SydenorPoints());

			// -1 is passed when there is no next level, otherwise the points still needed: a next
			// level at 5000 with 4200 overall gives 800.
			int pointsToNextLevel = nextLevel != null ? nextLevel.SydenorPoints - careerInfo.SydenorPointsOverall : -1;
			CareerView.SetPointsToNextLevel(pointsToNextLevel);

			CareerView.SetCareerProgress(currentMainLevel.Sublevels.Count, careerProgress);

			// Without a next main level, the next-level fields keep their old values and the view
			// switches to last-main-level mode.
			bool hasNextMainLevel = nextMainLevel != null;
			if (hasNextMainLevel) {
				CareerView.SetNextMainLevelImage(nextMainLevel.BadgeData.Url);
				CareerView.SetNextMainLevelName(nextMainLevel.Title.ToUpper());
				CareerView.SetNextMainLevelSydenorPoints(nextMainLevel.SydenorPoints());
				CareerView.SetLastMainLevelMode(false);
			} else {
				CareerView.SetLastMainLevelMode(true);
			}
		}

		public virtual void SetAchievements(System.Collections.Generic.List<ProfileScreenController.AchievementBadgeData> completedChallenges) {
			AchievementsView.DisplayBadges(completedChallenges);
		}

		public void SetFriends(int friends) {
			friendsInfoView.SetValue(friends.ToString());
		}

		public override void ShowLoadingIndicator(string message = null, System.Action cancelAction = null) {
			base.ShowLoadingIndicator(message, cancelAction);

			// Runs after the base call so the visibility check sees the indicator state that the
			// base call left.
			UpdateContentVisibility();
		}

		public override void HideLoadingIndicator() {
			base.HideLoadingIndicator();

			UpdateContentVisibility();
		}

		protected virtual void ShowCareerErrorView() {
			// At most one error view exists; a repeated failure keeps the existing one.
			if (CareerErrorView != null) {
				return;
			}

			CareerErrorView = Create<ErrorView>(transform);
			// Retry removes the error view first, then has the controller read the career data
			// again, which can bring up the loading indicator.
			CareerErrorView.SetButtonAction(() => {
				HideCareerErrorView();
				controller.RetryLoadCareer();
			});
			CareerErrorView.TrimSize();

			UpdateContentVisibility();

			NeedsLayoutChildren = true;
		}

		protected virtual void HideCareerErrorView() {
			if (CareerErrorView != null) {
				Destroy(CareerErrorView.gameObject);
				CareerErrorView = null;
			}

			UpdateContentVisibility();

			NeedsLayoutChildren = true;
		}

		private void UpdateContentVisibility() {
			// The back button and title stay visible; only the avatar and scroll content hide.
			bool hide = loadingIndicatorView != null || CareerErrorView != null;

			AvatarView.Hidden = hide;
			ContentScrollView.Hidden = hide;
		}

		protected override void LayoutChildren() {
			base.LayoutChildren();

			float topBarBottom = 0;
			if (topBar != null) {
				topBarBottom = topBar.Bottom;
			}

			float leftColumnReferenceWidth = FromReferenceWidth(LeftColumnReferenceWidth);
			float rightColumnReferenceWidth = FromReferenceWidth(RightColumnReferenceWidth);

			float contentHeight = 0;
			// Tracks the lowest bottom edge among shown views, skipping null or hidden ones, to
			// size the scroll content.
			void CheckContentHeight(UIRect rect) {
				if (rect != null && !rect.Hidden) {
					contentHeight = UnityEngine.Mathf.Max(rect.Bottom, contentHeight);
				}
			}

			void LayoutAvatarView(float top) {
				AvatarView.Width = leftColumnReferenceWidth;
				// The height follows from the width by a fixed ratio; the avatar sits 160 from the
				// left and 208 below the given top.
				AvatarView.Height = AvatarView.Width / 0.7816092f;
				AvatarView.Left = 160f;
				AvatarView.Top = top + 208f;
			}

			// Reparented to the screen first so the compact test measures Bottom in screen
			// coordinates. If the left width converts to 544, the avatar is about 696 high, its
			// bottom lies 904 below the top bar, and the compact layout is used when Height is
			// under the top bar bottom plus 928.
			AvatarView.Parent = transform;
			LayoutAvatarView(topBarBottom);
			// If the avatar would not fit with a 24 margin, everything goes into one scroll view:
			// the compact layout.
			bool useCompactLayout = Height < AvatarView.Bottom + 24f;

			ContentScrollView.Height = Height - topBarBottom;
			ContentScrollView.Top = topBarBottom;
			if (useCompactLayout) {
				ContentScrollView.Width = Width;
				ContentScrollView.Left = 0;

				// Compact layout: the back button, title and avatar move into the scroll content
				// and scroll with it.
				BackButton.Parent = ContentScrollView.Content.transform;
				titleLabel.Parent = ContentScrollView.Content.transform;
				AvatarView.Parent = ContentScrollView.Content.transform;

				// Views in the scroll content are placed in content coordinates, and the scroll
				// view already starts at the top bar, so the offset is dropped.
				topBarBottom = 0;
			} else {
				// Two-column layout: the scroll view is just wide enough for the right column plus
				// a 160 margin and is anchored to the right edge.
				ContentScrollView.Width = rightColumnReferenceWidth + 160f;
				ContentScrollView.Right = Width;

				BackButton.Parent = transform;
				titleLabel.Parent = transform;
				AvatarView.Parent = transform;
			}

			// This is 0 in the two-column layout; in the compact layout it puts the right column
			// 160 from the screen's right edge.
			float rightColumnX = ContentScrollView.Width - rightColumnReferenceWidth - 160f;

			BackButton.CenterX = 80f;
			BackButton.CenterY = topBarBottom + 120f;

			titleLabel.TrimSize();
			titleLabel.Width = leftColumnReferenceWidth;
			titleLabel.Left = 160f;
			titleLabel.CenterY = BackButton.CenterY;

			// Laid out again because topBarBottom may have been reset to 0 for the compact layout.
			LayoutAvatarView(topBarBottom);
			if (useCompactLayout) {
				CheckContentHeight(AvatarView);
			}

			// Subtracting the scroll view's top offset lines the points view up with the avatar's
			// top in both layouts.
			sydenorPointsInfoView.Top = AvatarView.Top - topBarBottom;
			sydenorPointsInfoView.Left = rightColumnX;
			CheckContentHeight(sydenorPointsInfoView);

			friendsInfoView.Left = sydenorPointsInfoView.Right + 24f;
			friendsInfoView.Top = sydenorPointsInfoView.Top;
			CheckContentHeight(friendsInfoView);

			CareerView.Width = rightColumnReferenceWidth;
			CareerView.Left = rightColumnX;
			CareerView.Top = sydenorPointsInfoView.Bottom + 48f;
			CheckContentHeight(CareerView);

			AchievementsView.Width = rightColumnReferenceWidth;
			AchievementsView.Left = rightColumnX;
			AchievementsView.Top = CareerView.Bottom + 48f;
			CheckContentHeight(AchievementsView);

			SettingsView.Width = rightColumnReferenceWidth;
			SettingsView.Left = rightColumnX;
			SettingsView.Top = AchievementsView.Bottom + 80f;
			CheckContentHeight(SettingsView);

			// The scroll content reaches the lowest shown view plus an 80 margin.
			ContentScrollView.Content.Height = contentHeight + 80f;

			if (CareerErrorView != null) {
				// Centred on the whole screen, outside the scroll content.
				CareerErrorView.Center = Size / 2;
			}
		}

	}

}
