/*
 * Shows an on/off toggle for the user's PersonalBestVirtualRider setting and keeps it in step with
 * saved settings. The view adds its controller in Awake, so Initialize can read the controller's
 * value to pick the toggle index, where 0 means on and 1 means off. Toggle changes flow back
 * through the controller, which saves them.
 */
using System;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ToggleBar;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Dashboard.RideModeSelection
{
	public class CompareWithPRQuickSettingsView : UIView
	{
		private UILabel compareWithPRLabel;
		public UIToggleBar CompareWithPRToggleBar { get; private set; }
		public CompareWithPRQuickSettingsViewController Controller { get; private set; }

		protected override void Awake()
		{
			Controller = AddComponent<CompareWithPRQuickSettingsViewController>();
		}

		protected override void Initialize()
		{
			base.Initialize();
			compareWithPRLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
			compareWithPRLabel.name = "compareWithPRLabel";
			compareWithPRLabel.Color = Colors.White;
			compareWithPRLabel.Text = I18n.Dashboard.Get("quickSettingsCompareWithPRTitle");

			CompareWithPRToggleBar = ToggleBarFactory.Create(transform,
					I18n.General.Get("onLabel"), I18n.General.Get("offLabel"));
			CompareWithPRToggleBar.name = "CompareWithPRToggleBar";
			CompareWithPRToggleBar.SelectedIndex = Controller.PersonalBestEnabled ? 0 : 1;
			// Maps the index back to a bool, and any index other than 0 or 1 throws, so the toggle
			// bar must keep exactly two options in on/off order.
			CompareWithPRToggleBar.OnValueChanged.AddListener((int i) => Controller.PersonalBestEnabled = i switch
			{
				0 => true,
				1 => false,
				_ => throw new ArgumentOutOfRangeException()
			});
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			compareWithPRLabel.TrimSize();
			
            CompareWithPRToggleBar.Top = compareWithPRLabel.Bottom + 8;
			CompareWithPRToggleBar.Width = Width;
			CompareWithPRToggleBar.Height = 48;
		}
	}

	public class CompareWithPRQuickSettingsViewController : ViewController
	{
		private IUserManager userManager;
		/// <summary>
		/// Stays null until first read, then caches the stored setting so later reads skip
		/// GetSettings; null also marks "never loaded" for the setter.
		/// </summary>
		private bool? personalBestEnabled;

		protected override void Awake()
		{
			base.Awake();
			userManager = Caliburn.Micro.IoC.Get<IUserManager>();
		}

		public bool PersonalBestEnabled
		{
			get
			{
				if (personalBestEnabled != null)
				{
					return personalBestEnabled.Value;
				}

				personalBestEnabled = userManager.GetSettings().PersonalBestVirtualRider;
				return personalBestEnabled.Value;
			}
			set
			{
				// Skips the save only when a cached value exists and matches, so before any read
				// every assignment is saved.
				if (personalBestEnabled != null && personalBestEnabled.Value == value)
					return;
				
				userManager.Save(userSettingsData =>
				{
					userSettingsData.PersonalBestVirtualRider = value;
				});
				// The cache is updated after Save so the getter returns the new value without
				// reloading settings.
				personalBestEnabled = value;
			}
		}
	}
}
