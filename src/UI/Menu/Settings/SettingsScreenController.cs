/*
 * Controller that finds its SettingsScreenBase on the same object, tags crash reports as
 * "settings", holds the workout flag and forwards language-dialog requests.
 */
using Sydenor.UI.Common.Screens;

namespace Sydenor.UI.Menu.Settings
{
	public class SettingsScreenController : BaseScreenController
	{
		private SettingsScreenBase screen;

		public bool Workout { get; set; }
		protected override void Awake()
		{
			base.Awake();

			screen = GetComponent<SettingsScreenBase>();

			SetCrashHandlerScreenName("settings");
		}

		public LanguageChangeTwoButtonDialog ShowLanguageDialog()
		{
			return screen.ShowLanguageDialog();
		}
	}
}
