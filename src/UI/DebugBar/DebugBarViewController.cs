using System.Linq;
using Caliburn.Micro;
using PeldaRia.UI.Controller;
using Sydenor.Backend.Career;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Login;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Braze;
using Sydenor.UI.Braze.Data.CustomEvent;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.DebugBar
{
	/// <summary>
	/// Actions of the debug bar's test buttons. Per-user services are resolved at each action,
	/// because the bar lives across sign-ins; without a signed-in user the actions do nothing.
	/// </summary>
	public class DebugBarViewController : ViewController
	{
		/// <summary>
		/// The slider's 0..1 maps linearly onto 0 W .. the highest listed simulator power.
		/// </summary>
		private static readonly int MaxSimulatorPower = UserSettingsData.SimulatorPowerValues.Max();

		private DebugBarView view;
		private ILoginManager loginManager;

		protected override void Awake()
		{
			base.Awake();
			view = GetComponent<DebugBarView>();
			loginManager = IoC.Get<ILoginManager>();
		}

		private DeviceSetManager DeviceSetManager => loginManager.IsLogged ? IoC.Get<DeviceSetManager>() : null;

		private bool CanUseSimulators => loginManager.IsLogged && IoC.Get<IUserManager>().GetUser().CanUseSimulators();

		/// <summary>
		/// Shows the current simulator state and moves the slider to the current power; -1 marks the
		/// simulator unavailable.
		/// </summary>
		public void InitSimulator()
		{
			if (!CanUseSimulators)
			{
				view.UpdateSimState(false, -1);
				return;
			}

			var manager = DeviceSetManager;
			view.UpdateSimState(manager.UseSimulators, manager.SimulatorPower, (float)manager.SimulatorPower / MaxSimulatorPower);
		}

		public void SwitchSimulator()
		{
			if (CanUseSimulators)
			{
				var manager = DeviceSetManager;
				manager.UseSimulators = !manager.UseSimulators;
			}
			InitSimulator();
		}

		public void SetSimulator(float value)
		{
			if (!CanUseSimulators)
				return;

			var manager = DeviceSetManager;
			manager.SimulatorPower = Mathf.RoundToInt(Mathf.Clamp01(value) * MaxSimulatorPower);
			view.UpdateSimState(manager.UseSimulators, manager.SimulatorPower);
		}

		public void ShowTestNotification()
		{
			FlashMessageFactory.Create("Test notification").Show();
		}

		public void IncreaseCareerLevel()
		{
			ChangeCareerLevel(1);
		}

		public void DecreaseCareerLevel()
		{
			ChangeCareerLevel(-1);
		}

		/// <summary>
		/// Moves the career points to the threshold of the neighbouring level; nothing happens past
		/// the first or the last level.
		/// </summary>
		private void ChangeCareerLevel(int step)
		{
			if (!loginManager.IsLogged)
				return;

			var careerManager = IoC.Get<CareerManager>();
			var levels = careerManager.GetCareerLevels();
			if (levels == null || careerManager.GetCurrentLevel(out int levelIndex) == null)
				return;

			int newIndex = levelIndex + step;
			if (newIndex < 0 || newIndex >= levels.Count)
				return;

			careerManager.Save(c => c.SydenorPointsOverall = levels[newIndex].SydenorPoints);
		}

		public void ShowBrazeInAppMessage()
		{
			var brazeController = FindObjectOfType<BrazeController>();
			if (brazeController == null)
			{
				log.Warn("No BrazeController to log the debug event with");
				return;
			}
			brazeController.LogCustomEvent(BasicBrazeCustomEvent.BrazeTestEvent1);
		}

		public void WipeBrazeData()
		{
			var brazeController = FindObjectOfType<BrazeController>();
			if (brazeController == null)
			{
				log.Warn("No BrazeController to wipe");
				return;
			}
			brazeController.DebugWipe();
		}
	}
}
