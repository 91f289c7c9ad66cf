/*
 * Shows a splash screen with a background, logo and text while the backend starts, the app version
 * is checked and the last user is logged in, then adds a UIController and removes itself. Control
 * passes through a chain of flags. FadeInCoroutine sets isFadedIn, and Update then starts Init
 * once. Init sets initialized after adding the UIController, and Update reacts by starting
 * FadeOutCoroutine, which ends in DestroyPreloader. In the editor with skipInEditor set, the fades
 * are skipped: Init is awaited directly and the object is then destroyed.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using PeldaRia.Maths;
using PeldaRia.UI.Controller;
using PeldaRia.Utils;
using Sydenor.Backend;
using Sydenor.Backend.Login;
using Sydenor.Backend.Updater;
using Sydenor.Utils;
using AiUnity.NLog.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI {
	public class UIControllerPreloader : MonoBehaviourWithLog {
		[SerializeField]
		private bool skipInEditor = false;
		[SerializeField]
		private GameObject gameObjectToPlaceUIController = null;
		[SerializeField]
		private Image background = null;
		[SerializeField]
		private Image logo = null;
		[SerializeField]
		private Text text = null;
		[SerializeField]
		private float fadeDuration;
		[SerializeField]
		private float delay;
		[SerializeField]
		private float minimumLogoDelay;

		/// <summary>
		/// Set by FadeInCoroutine and cleared again at the start of FadeOutCoroutine; Update does
		/// nothing while it is false, which is why the skip-in-editor path never reaches FadeOut.
		/// </summary>
		private bool isFadedIn = false;
		private bool initialized = false;
		/// <summary>
		/// This flag and fadeOutStarted make Update start Init and the fade-out once each, although
		/// Update runs every frame.
		/// </summary>
		private bool initializing = false;
		private bool fadeOutStarted = false;
		/// <summary>
		/// Realtime at which the fade-in finished; FadeOutCoroutine measures minimumLogoDelay from
		/// this moment.
		/// </summary>
		private float fadeInTime;

		void Awake() {
			if (SystemConfig.IsMpttAppMacro) { // we can't allow to build app with test macro because it can have a serious impact on final user!
				throw new ArgumentException("Needs to remove macro MPTEST_APP in build settings. Switch \"Sydenor/MPTT Build\" in Unity editor menu.");
			}

			logo.color = Colors.White0;
			// Only the alpha of the text is cleared, so the colour set in the Inspector is kept
			// for the fade-in.
			var color = text.color;
			color.a = 0;
			text.color = color;
		}

		private void Start() {
			if (skipInEditor && SystemConfig.IsEditor) {
				// The continuation runs on the current synchronization context, so the GameObject
				// is destroyed from the Unity thread, and it destroys the preloader whether Init
				// succeeded or not.
				Init().ContinueWith(task => {
					DestroyPreloader();
				}, TaskScheduler.FromCurrentSynchronizationContext());
			} else {
				StartCoroutine(FadeInCoroutine());
			}
		}

		private void Update() {
			if (!isFadedIn) return;
			// Init is not awaited here; its completion is seen through the initialized flag on
			// later frames.
			if (!initializing) Init();
			if (initialized && !fadeOutStarted) FadeOut();
		}

		private void FadeOut() {
			StartCoroutine(FadeOutCoroutine());
			fadeOutStarted = true;
		}

		private async Task Init() {
			initializing = true;
			LoggedUserInfo user;
			try {
				AppBootstrapper.Init();
			}
			catch (Exception e) {
				log.Fatal(e, $"Backend init failed: {ExceptionUtils.StrictToString(e)}");
				// After a bootstrap failure initialized stays false, so the splash never fades out
				// while the quit proceeds.
				ApplicationUtils.Quit(-1);
				return;
			}

			// Update, login and data failures do not throw here; they give a null user, and null
			// is still passed to SetLoggedUser.
			user = await CheckAndLoginUser();
			gameObjectToPlaceUIController.AddComponent<UIController>().SetLoggedUser(user);

			initialized = true;
		}

		private async Task<LoggedUserInfo> CheckAndLoginUser() {
			if (await TryIsAppUpdateRequired()) {
				return null;
			}

			LoggedUserInfo user = await TryLoginLastLoggedUser();
			// Mandatory data is loaded only for a logged-in user; a failure there is logged and
			// the user is still returned.
			if (user != null)
				await TryLoadMandatoryData();

			return user;
		}

		private async Task<LoggedUserInfo> TryLoginLastLoggedUser() {
			try {
				return await IoC.Get<ILoginManager>().LoginLastLoggedUser();
			}
			catch (Exception e) {
				log.Error(e, $"TryLoginLastLoggedUser failed: {e.Message}");
				return null;
			}
		}

		private async Task TryLoadMandatoryData() {
			try {
				await IoC.Get<UserContainer>().MandatoryDataInit(default);
			}
			catch (Exception e) {
				log.Warn(e, $"TryLoadMandatoryData failed: {e.Message}");
			}
		}

		private async Task<bool> TryIsAppUpdateRequired() {
			try {
				var appVersionManager = IoC.Get<AppVersionManager>();
				// Three sources are tried in order: an update already known to be required, update
				// info fresh enough for startup, then an online check. A failed check or any
				// exception counts as no update required, so startup continues.
				if (appVersionManager.IsRequiredUpdate)
					return true;

				if (appVersionManager.IsUpdateInfoFreshForStartup())
					return appVersionManager.IsRequiredUpdate;

				var checkResult = await appVersionManager.CheckForUpdateAsync(default);
				if (checkResult.Succeeded) {
					return appVersionManager.IsRequiredUpdate;
				}
			}
			catch (Exception e) {
				log.Warn(e, $"TryIsAppUpdateRequired failed: {e.Message}");
			}

			return false;
		}

		System.Collections.IEnumerator FadeInCoroutine() {
			isFadedIn = false;

			yield return null;
			yield return null;
			yield return null; // wait a little because the sizes of the elements may not be calculated yet

			StartCoroutine(TweenAlphaCoroutine(logo, 0, 1, fadeDuration));
			StartCoroutine(TweenAlphaCoroutine(text, 0, 1, fadeDuration));

			// The splash counts as faded in only after delay seconds plus one frame; if delay is
			// shorter than fadeDuration the tweens are still running at that point.
			yield return new WaitForSeconds(delay);
			yield return null;
			fadeInTime = Time.realtimeSinceStartup;
			isFadedIn = true;
		}

		System.Collections.IEnumerator FadeOutCoroutine() {
			isFadedIn = false;
			yield return null;

			// Example: with fadeInTime 2.0 and minimumLogoDelay 1.5 the logo stays until realtime
			// passes 3.5, even if Init finished at 2.1.
			yield return new WaitUntil(() => Time.realtimeSinceStartup > fadeInTime + minimumLogoDelay);

			StartCoroutine(TweenAlphaCoroutine(text, 1, 0, fadeDuration));
			StartCoroutine(TweenAlphaCoroutine(logo, 1, 0, fadeDuration));
			yield return new WaitForSeconds(delay);

			// The background starts fading only after the logo and text have had delay seconds, so
			// what lies behind the splash shows last.
			StartCoroutine(TweenAlphaCoroutine(background, 1, 0, fadeDuration));
			yield return new WaitForSeconds(delay);
			yield return null;

			DestroyPreloader();
		}

		private void DestroyPreloader() {
			GameObject go = gameObject;
			// Deactivating first hides the object at once, since Destroy only takes effect at the
			// end of the frame.
			go.SetActive(false);
			Destroy(go);
		}

		/// <summary>
		/// Uses realtimeSinceStartup, so the time scale does not slow the fade. With a duration of
		/// zero or less the loop never runs and the colour stays unchanged.
		/// </summary>
		private static System.Collections.IEnumerator TweenAlphaCoroutine<T>(T graphic, float from, float to, float duration) where T : Graphic {
			float timeStart = Time.realtimeSinceStartup;
			float timeCurrent = timeStart;
			while (timeCurrent < timeStart + duration) {
				timeCurrent = Time.realtimeSinceStartup;
				Color color = graphic.color;
				// The last pass can read a time past the end; whatever the interpolation returns
				// then, Clamp01 keeps the alpha within 0 to 1.
				color.a = VTMath.Clamp01(VTMath.Lerp(timeStart, from, timeStart + duration, to, timeCurrent));
				graphic.color = color;
				yield return new WaitForEndOfFrame();
			}
		}
	}
}
