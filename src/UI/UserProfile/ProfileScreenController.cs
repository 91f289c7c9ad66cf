/*
 * Loads the profile screen's data and keeps it current. On Start it sets the user name, reads the
 * cached career info and levels, and builds the achievement badges. A null cached value marks that
 * part as loading; the refreshed messages clear the flag, store any non-null data and update the
 * screen. While either part is loading the screen shows a loading indicator whose cancel action
 * closes the screen; once both finish, missing data shows the career error view, whose retry calls
 * back in here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Achievements;
using Sydenor.Backend.Career.CareerInfo;
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.User;
using Sydenor.UI.UserProfile;
using Sydenor.UI.UserProfile.AvatarSetup;
using Sydenor.UI.UserProfile.Career;
using Sydenor.UI.UserProfile.Career.Achievement;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI.UserProfile {

	public class ProfileScreenController : ScreenController,
		IHandle<CareerInfoRefreshedMessage>,
		IHandle<CareerLevelsRefreshedMessage>,
		IHandle<ChallengesRefreshedMessage>,
		IHandle<CareerAchievementsRefreshedMessage> {

		private ProfileScreenBase screen;

		private IUserManager userManager;
		private IChallengeManager challengeManager;
		private CareerManager careerManager;

		private UserData user;

		private CareerInfoData careerInfo;
		private IReadOnlyList<CareerLevelData> careerLevels;
		private bool loadingCareerLevels;
		private bool loadingCareerInfo;

		/// <summary>
		/// True while career info or career levels is still awaited.
		/// </summary>
		private bool LoadingCareer {
			get { return loadingCareerInfo || loadingCareerLevels; }
		}

		protected override void Awake() {
			base.Awake();

			screen = GetComponent<ProfileScreenBase>();

			userManager = IoC.Get<IUserManager>();
			challengeManager = IoC.Get<IChallengeManager>();
			careerManager = IoC.Get<CareerManager>();

			user = userManager.GetUser();
		}

		protected override void Start() {
			base.Start();

			screen.SetUserName(user.Username);
			LoadCareer();
			LoadAchievements();
		}

		public void ShowCareerDetail() {
			var careerDetailScreen = UIScreen.CreateScreen<CareerDetailScreenBase, CareerDetailScreenDesktop, CareerDetailScreenMobile, CareerDetailScreenAppleTv>();
			ScreensController.Push(careerDetailScreen);
		}

		public void ShowAchievementsDetail() {
			var achievementsScreen = UIScreen.CreateScreen<AchievementsScreenBase, AchievementsScreenDesktop, AchievementsScreenBase, AchievementsScreenDesktop>();
			ScreensController.Push(achievementsScreen);
		}

		public void ShowAppearanceSettings() {
			var screen = UIScreen.CreateScreen<AvatarSetupMainScreenBase, AvatarSetupMainScreenDesktop, AvatarSetupMainScreenMobile, AvatarSetupMainScreenDesktop>();
			ScreensController.Push(screen);
		}

		public void RetryLoadCareer() {
			LoadCareer();
		}

		private void LoadCareer() {
			careerInfo = careerManager.GetCareerInfo();
			// A null cached value counts as a load in progress, ended by the matching refreshed
			// message.
			loadingCareerInfo = careerInfo == null;

			careerLevels = careerManager.GetCareerLevels();
			loadingCareerLevels = careerLevels == null;

			UpdateCareer();
		}

		private void LoadAchievements() {
			// Completed career achievements that are not notification-only, with duplicates
			// removed, are joined with completed challenges, which use DateTo as the badge date; a
			// null achievement list counts as empty.
			IEnumerable<AchievementBadgeData> achievementsBadge = (careerManager.GetCareerAchievements() ?? new List<CareerAchievementData>())
				.Where((a) => !a.NotificationOnly && a.IsCompleted())
				.Distinct()
				.Select((a) => new AchievementBadgeData(a.Badge.Url, a.UnlockedAt));

			IEnumerable<AchievementBadgeData> challengesBadge = challengeManager.GetChallenges()
				.Where((c) => c.IsCompleted)
				.Select((a) => new AchievementBadgeData(a.LogoUrl, a.DateTo));

			IEnumerable<AchievementBadgeData> badgesData = achievementsBadge.Concat(challengesBadge);

			screen.SetAchievements(badgesData.ToList());
		}

		private void UpdateCareer() {
			if (LoadingCareer) {
				// Returning here leaves the career view as it was until both parts arrive.
				screen.ShowLoadingIndicator(cancelAction: screen.Close);
				return;
			} else {
				screen.HideLoadingIndicator();
			}
			// Loading ended but a part is still missing; the all-null call makes the screen show
			// its error view.
			if (careerInfo == null || careerLevels == null) {
				screen.SetCareer(null, null, null, null, null, 0);
				return;
			}
			CareerMainLevelData currentMainLevel = careerManager.GetCurrentMainLevel();
			CareerMainLevelData nextMainLevel = careerManager.GetNextMainLevel();
			CareerLevelData currentLevel = careerManager.GetCurrentLevel();
			CareerLevelData nextLevel = careerManager.GetNextLevel();

			float careerProgress = GetCareerProgress();

			screen.SetCareer(careerInfo, currentLevel, nextLevel, currentMainLevel, nextMainLevel, careerProgress);
		}

		private float GetCareerProgress() {
			if (careerInfo == null || careerLevels == null) {
				return 0;
			}

			CareerLevelData currentLevel = careerManager.GetCurrentLevel(out int virtualCurrentLevelIndex, out int currentLevelIndex);
			if (currentLevel == null || currentLevelIndex == -1) {
				return 0;
			}

			CareerLevelData nextLevel = careerManager.GetNextLevel();
			if (nextLevel == null) {
				// At the last level the progress is the whole level index with no fraction.
				return currentLevelIndex;
			}

			int careerPoints = careerInfo.SydenorPointsOverall;
			// InverseLerp clamps to 0..1, so index 3, levels at 1000 and 2000 points and 1500
			// overall give 3.5.
			float progressInLevel = Mathf.InverseLerp(currentLevel.SydenorPoints, nextLevel.SydenorPoints, careerPoints);
			return currentLevelIndex + progressInLevel;
		}

		void IHandle<CareerInfoRefreshedMessage>.Handle(CareerInfoRefreshedMessage message) {
			// Messages can arrive after the screen is destroyed and are ignored then.
			if (IsDestroyed) {
				return;
			}

			loadingCareerInfo = false;
			// A refresh without data still ends the loading state but keeps any earlier value.
			if (message.careerInfo != null) {
				careerInfo = message.careerInfo;
			}

			UpdateCareer();
		}

		void IHandle<CareerLevelsRefreshedMessage>.Handle(CareerLevelsRefreshedMessage message) {
			if (IsDestroyed) {
				return;
			}

			loadingCareerLevels = false;
			if (message.Levels != null) {
				careerLevels = message.Levels;
			}

			UpdateCareer();
		}

		/// <summary>
		/// Either refresh rebuilds the whole badge list from both sources.
		/// </summary>
		public void Handle(ChallengesRefreshedMessage message) {
			if (IsDestroyed) {
				return;
			}

			LoadAchievements();
		}

		public void Handle(CareerAchievementsRefreshedMessage message) {
			if (IsDestroyed) {
				return;
			}

			LoadAchievements();
		}

		/// <summary>
		/// Pairs a badge image URL with the date shown for it.
		/// </summary>
		public readonly struct AchievementBadgeData {

			public string LogoUrl { get; }

			public DateTime Date { get; }

			public AchievementBadgeData(string logoUrl, DateTime date) {
				this.LogoUrl = logoUrl;
				this.Date = date;
			}

		}

	}
}
