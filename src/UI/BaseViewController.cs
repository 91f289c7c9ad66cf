using PeldaRia.UI;
using PeldaRia.UI.Controller;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Device;

namespace Sydenor.UI
{
	/// <summary>
	/// Base class for view controllers, it allows setting up some common things.
	/// </summary>
	public class BaseViewController: ViewController
	{
		#region Variables
		/// <summary>
		/// The device environment settings.
		/// </summary>
		protected IDeviceEnvironment EnvironmentSettings;
		#endregion Variables

		/// <summary>
		/// The selected sport profile.
		/// </summary>
		/// <value>The selected sport profile.</value>
		public SportProfile SelectedSportProfile { 
			get {
				// EnvironmentSettings is assigned only in Awake, so this property must not be read
				// before Awake has run.
				return EnvironmentSettings.SportProfile; 
			}
		}

		/// <inheritdoc/>
		protected override void Awake()
		{
			// Base Awake runs first, and only then is the environment resolved from the
			// Caliburn.Micro container.
			base.Awake();

			// get the core settings manager
			EnvironmentSettings = Caliburn.Micro.IoC.Get<IDeviceEnvironment>();
		}
	}
}
