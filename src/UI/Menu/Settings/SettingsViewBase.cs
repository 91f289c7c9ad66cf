/*
 * Builds a two-column settings panel at runtime and keeps it in step with a
 * SettingsViewController. Initialize creates every row through AddDropdown or AddSwitch. Each of
 * these makes the control, adds a listener that forwards user changes to a controller method, and
 * registers a label and a Row. UpdateSize and LayoutChildren then size and place only the visible
 * rows. The controller pushes items and selections back through the public Set and Initialize
 * methods, each wrapped in Fill so the change events they raise are not echoed back. Screens trim
 * the panel with the Hide methods: those for single settings destroy a row, while
 * SetWorkoutSpecificSettings only hides rows.
 */
using System.Collections.Generic;
using PeldaRia.UI;
using PeldaRia.UI.Dropdown;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using Sydenor.UI.Training.Drafting;
using UnityEngine;

namespace Sydenor.UI.Menu.Settings
{
	/// <summary>
	/// The list of settings: one row a setting, its label in the left cell and its dropdown or
	/// switch in the right cell, cells of GetGridCellSize. The SettingsViewController added in
	/// Awake fills the controls in its Start; each change of a control goes to the controller.
	/// Rows of settings that do not apply (other sport, no permission, hidden by the screen) are
	/// hidden and take no place; the view sizes itself to its visible rows.
	/// </summary>
	public abstract class SettingsViewBase : UIView
	{
		/// <summary>
		/// Vertical gap between two visible rows; none is added after the last row.
		/// </summary>
		private const float RowSpacing = 8f;
		/// <summary>
		/// Added both above the first row and below the last, so a panel with no visible rows is
		/// still twice this tall.
		/// </summary>
		private const float VerticalPadding = 16f;

		/// <summary>
		/// A setting's label and control, in display order.
		/// </summary>
		private class Row
		{
			public UILabel Label;
			public UIView Control;
			/// <summary>
			/// Mirrors the Hidden flag of both views; UpdateSize and LayoutChildren read only this
			/// flag to skip the row.
			/// </summary>
			public bool Hidden;
		}

		/// <summary>
		/// Rows in the order Initialize adds them, which is also the top-to-bottom display order;
		/// RemoveRow takes entries out, HideRow leaves them in.
		/// </summary>
		private readonly List<Row> rows = new List<Row>();

		public SettingsViewController Controller { get; private set; }

		/// <summary>
		/// Reads through Controller, so it is only usable after Awake has added the controller.
		/// </summary>
		public SportProfile ActiveSportProfile => Controller.CurrentSportProfile;

		public UIDropdown PowerUnitDropdown { get; private set; }
		public UISwitch AutoPauseToggle { get; private set; }
		public UISwitch SaveWarmupCooldownToggle { get; private set; }
		public UIDropdown RiderCameraDistanceDropdown { get; private set; }
		public UIDropdown GraphicsQualityDropdown { get; private set; }
		/// <summary>
		/// Stays null when the controller does not allow the new video settings; FillDropdown,
		/// SelectDropdown and HideRow all tolerate that.
		/// </summary>
		public UIDropdown videoPlayerDropdown;
		public UIDropdown VideoQualityDropdown { get; private set; }
		public UIDropdown DraftingDropdown { get; private set; }
		public UISwitch ShowRiderLabelsToggle { get; private set; }
		public UISwitch ShowDetailAltitudeChartToggle { get; private set; }
		public UISwitch ShowNearbyListToggle { get; private set; }
		public UISwitch ShowSplitInfoToggle { get; private set; }
		public UISwitch EnableSoundsToggle { get; private set; }
		public UISwitch AllowPanoramaToggle { get; private set; }
		public UISwitch EnableLiveSegmentsToggle { get; private set; }
		public UISwitch EnableAutoCameraModeSwitchToggle { get; private set; }
		public UIDropdown LanguageDropdown { get; private set; }
		public UIDropdown UIScaleDropdown { get; private set; }
		public UIDropdown RealityLevelDropdown { get; private set; }
		public UISwitch UseGlobalBikeToggle { get; private set; }
		public UIDropdown GhostRiderCountDropdown { get; private set; }
		public UISwitch SimulatorEnabledToggle { get; private set; }
		public UIDropdown SimulatorPowerDropdown { get; private set; }
		public UISwitch ShowRouteHashToggle { get; private set; }
		public UISwitch EnableRideNextToggle { get; private set; }

		/// <summary>
		/// Set while the controller fills a control, so that the change it raises is not sent back
		/// to the controller as a choice of the user.
		/// </summary>
		private bool filling;

		/// <summary>
		/// Size of one cell; the label cell and the control cell share it, so the panel is twice
		/// its width.
		/// </summary>
		protected abstract Vector2 GetGridCellSize();

		protected override void Awake()
		{
			base.Awake();
			// Added before Initialize, which reads the controller's permissions to pick the rows.
			Controller = AddComponent<SettingsViewController>();
		}

		protected override void Initialize()
		{
			base.Initialize();

			// The power unit, drafting, live segments, reality level and ghost riders rows are
			// created hidden for any profile other than cycling; they still exist and still
			// receive values from the controller.
			bool cycling = Controller.CurrentSportProfile == SportProfile.Cycling;

			// The selected index is cast straight to the enum, so the items the controller
			// supplies must be listed in the enum's order.
			PowerUnitDropdown = AddDropdown("settingsPowerUnitLabel", i => Controller.UpdatePowerUnit((PowerUnit)i), !cycling);
			AutoPauseToggle = AddSwitch("settingsAutoPauseLabel", Controller.UpdateAutoPause);
			SaveWarmupCooldownToggle = AddSwitch("settingsSaveWarmupCooldown", Controller.UpdateSaveWarmupCooldown);
			RiderCameraDistanceDropdown = AddDropdown("settingsCameraDistanceLabel", i => Controller.UpdateRiderCameraDistance((RiderCameraDistance)i));
			GraphicsQualityDropdown = AddDropdown("settingsGraphicsQualityLabel", Controller.UpdateGraphicsQuality);
			if (Controller.CanShowNewVideoSettings)
			{
				videoPlayerDropdown = AddDropdown("settingsVideoPlayerLabel", Controller.UpdateVideoPlayer);
			}
			VideoQualityDropdown = AddDropdown("settingsVideoQualityLabel", Controller.UpdateVideoQuality);
			// The index picks an entry of UserSettingsData.DraftingDisplayUnitsVales, so the
			// drafting items must follow that array's order.
			DraftingDropdown = AddDropdown("settingsDraftingLabel", i => Controller.UpdateDrafting(UserSettingsData.DraftingDisplayUnitsVales[i]), !cycling);
			ShowRiderLabelsToggle = AddSwitch("showRiderLabels", Controller.UpdateShowRiderLabels);
			ShowDetailAltitudeChartToggle = AddSwitch("settingsShowDetailAltitudeChartLabel", Controller.UpdateShowDetailAltitudeChart);
			ShowNearbyListToggle = AddSwitch("settingsShowNearbyListLabel", Controller.UpdateShowNearbyList);
			ShowSplitInfoToggle = AddSwitch("settingsShowSplitInfoLabel", Controller.UpdateShowSplitInfo);
			EnableSoundsToggle = AddSwitch("settingsEnableSoundsLabel", Controller.UpdateEnableSounds);
			AllowPanoramaToggle = AddSwitch("settingsAllowPanoramicViewLabel", Controller.UpdateAllowPanorama);
			EnableLiveSegmentsToggle = AddSwitch("settingsEnableLiveSegmentsLabel", Controller.UpdateLiveSegmentsEnablement, !cycling);
			EnableAutoCameraModeSwitchToggle = AddSwitch("SettingsEnableAutoCameraSwitching", Controller.UpdateAutoCameraModeSwitchEnablement);
			LanguageDropdown = AddDropdown("languageLabel", Controller.ShowUpdateLanguageDialog);
			// The index is written to the controller's UiScaleIndex property, which the Fill below
			// also reads back to preselect the item.
			UIScaleDropdown = AddDropdown("settingsUiScaleLabel", i => Controller.UiScaleIndex = i);
			RealityLevelDropdown = AddDropdown("settingsRealityLevelLabel", Controller.UpdateRealityLevel, !cycling);
			// These three rows are hidden by the controller's permissions rather than by the
			// sport: each is hidden when its matching Can property is false.
			UseGlobalBikeToggle = AddSwitch("settingsUseGlobalBikeLabel", Controller.SetUseGlobalBike, !Controller.CanChangeBikeSource);
			GhostRiderCountDropdown = AddDropdown("settingsGhostRiderCountLabel", Controller.UpdateGhostRiderCount, !cycling);
			SimulatorEnabledToggle = AddSwitch("settingsUseSimulatorLabel", Controller.SetSimulatorEnabled, !Controller.CanUseSimulators);
			SimulatorPowerDropdown = AddDropdown("settingsSimulatorPowerLabel", Controller.UpdateSimulatorPower, !Controller.CanUseSimulators);
			ShowRouteHashToggle = AddSwitch("settingsShowArHashLabel", Controller.SetShowRouteHash, !Controller.CanShowRouteHash);
			EnableRideNextToggle = AddSwitch("settingsEnableRideNextLabel", Controller.UpdateRideNextEnable);

			// The UI scale list does not depend on any saved setting, so it is filled here.
			Fill(() =>
			{
				UIScaleDropdown.SetItems(Controller.UIScaleItems);
				UIScaleDropdown.SelectedIndex = Controller.UiScaleIndex;
			});

			// Sizes the panel once all rows exist; later hides and removals call UpdateSize again.
			UpdateSize();
		}

		private UIDropdown AddDropdown(string labelKey, System.Action<int> changed, bool hidden = false)
		{
			// The control is parented to this view and named after the label key with a Dropdown
			// suffix, e.g. settingsDraftingLabelDropdown.
			UIDropdown dropdown = DropdownFactory.Create(transform, labelKey + "Dropdown", ButtonSize.Plain);
			// Changes raised while filling are dropped, and a negative index is never passed on,
			// so the controller only sees user selections.
			dropdown.OnValueChanged.AddListener(i =>
			{
				if (!filling && i >= 0)
				{
					changed(i);
				}
			});
			AddRow(labelKey, dropdown, hidden);
			return dropdown;
		}

		private UISwitch AddSwitch(string labelKey, System.Action<bool> changed, bool hidden = false)
		{
			UISwitch toggle = ToggleFactory.CreateSwitch(transform, labelKey + "Toggle");
			toggle.OnValueChanged.AddListener(on =>
			{
				if (!filling)
				{
					changed(on);
				}
			});
			AddRow(labelKey, toggle, hidden);
			return toggle;
		}

		private void AddRow(string labelKey, UIView control, bool hidden)
		{
			// The key is looked up in the settings translations for the visible text, and the raw
			// key becomes the label's object name.
			UILabel label = LabelFactory.Create(transform, I18n.Settings.Get(labelKey));
			label.name = labelKey;
			label.Color = Colors.White;
			label.Alignment = TextAnchor.MiddleLeft;

			var row = new Row { Label = label, Control = control };
			rows.Add(row);
			// Applied after the row is in the list and through SetRowHidden, so the row flag and
			// both views start out equal.
			SetRowHidden(row, hidden);
		}

		private void SetRowHidden(Row row, bool hidden)
		{
			row.Hidden = hidden;
			row.Label.Hidden = hidden;
			row.Control.Hidden = hidden;
		}

		private void HideRow(UIView control)
		{
			// Matching is by control reference: a null control, or one whose row was removed,
			// finds nothing and the call does nothing.
			Row row = rows.Find(r => r.Control == control);
			if (row != null)
			{
				SetRowHidden(row, true);
				// Resizes after each single hide, so SetWorkoutSpecificSettings recomputes the
				// size once per hidden row.
				UpdateSize();
			}
		}

		/// <summary>
		/// Takes the row out for good: its views are destroyed and its control reads null after.
		/// </summary>
		private void RemoveRow(UIView control)
		{
			Row row = rows.Find(r => r.Control == control);
			if (row == null)
			{
				return;
			}
			// The row leaves the list before UpdateSize runs, so its height is given back at once.
			rows.Remove(row);
			Destroy(row.Label.gameObject);
			Destroy(row.Control.gameObject);
			UpdateSize();
		}

		/// <summary>
		/// Width of the two cells, height of the visible rows with spacing and padding.
		/// </summary>
		private void UpdateSize()
		{
			Vector2 cell = GetGridCellSize();
			int visibleRows = rows.FindAll(r => !r.Hidden).Count;
			// E.g. cells of 300 by 40 with 5 visible rows: 5*40 + 4*8 + 2*16 = 264 high and 600
			// wide; with no visible rows Mathf.Max keeps the spacing at 0, giving 32.
			float height = visibleRows * cell.y + Mathf.Max(0, visibleRows - 1) * RowSpacing + 2 * VerticalPadding;
			Size = new Vector2(2 * cell.x, height);
			// Control positions only follow the new size once LayoutChildren runs.
			NeedsLayoutChildren = true;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			Vector2 cell = GetGridCellSize();
			// Rows are placed downward from the top padding; each visible row advances top by a
			// cell height plus spacing, so with 40-high cells the second visible row starts at 16
			// + 40 + 8 = 64.
			float top = VerticalPadding;
			foreach (Row row in rows)
			{
				if (row.Hidden)
				{
					continue;
				}
				row.Label.Size = cell;
				row.Label.Position = new Vector2(0, top);
				// A dropdown fills the right cell's width; a switch keeps its own size. Either sits
				// at the right edge, centred on the row.
				if (row.Control is UIDropdown)
				{
					row.Control.Width = cell.x;
				}
				row.Control.Right = 2 * cell.x;
				row.Control.CenterY = top + cell.y / 2;
				top += cell.y + RowSpacing;
			}
		}

		private void Fill(System.Action fill)
		{
			// The finally block clears the flag even if fill throws; otherwise every later user
			// change would be ignored.
			filling = true;
			try
			{
				fill();
			}
			finally
			{
				filling = false;
			}
		}

		private void FillDropdown(UIDropdown dropdown, string[] items)
		{
			// Null once a Hide method has removed the row, or when the video player row was never
			// created; the controller's value is then dropped.
			if (dropdown == null)
			{
				return;
			}
			Fill(() => dropdown.SetItems(items));
		}

		private void SelectDropdown(UIDropdown dropdown, int index)
		{
			if (dropdown == null)
			{
				return;
			}
			Fill(() => dropdown.SelectedIndex = index);
		}

		private void SetSwitch(UISwitch toggle, bool on)
		{
			Fill(() => toggle.IsOn = on);
		}

		#region Screen options

		public void HideRealityLevelSettings()
		{
			// RemoveRow runs while the property still holds the control it must find; nulling
			// afterwards turns later Set calls from the controller into no-ops.
			RemoveRow(RealityLevelDropdown);
			RealityLevelDropdown = null;
		}

		public void HideVideoPlayerSettings()
		{
			RemoveRow(videoPlayerDropdown);
			videoPlayerDropdown = null;
		}

		public void HideGhostRidersSettings()
		{
			RemoveRow(GhostRiderCountDropdown);
			GhostRiderCountDropdown = null;
		}

		public void HideLanguage()
		{
			RemoveRow(LanguageDropdown);
			LanguageDropdown = null;
		}

		/// <summary>
		/// During a workout only the settings that act on the ride stay: auto pause, camera
		/// distance, graphics and video quality, rider labels, panorama, ghost riders, the
		/// simulator and the route hash.
		/// </summary>
		public void SetWorkoutSpecificSettings()
		{
			// Rows are hidden, not destroyed, so the controller can still fill them; a null or
			// already removed control is skipped by HideRow.
			HideRow(PowerUnitDropdown);
			HideRow(SaveWarmupCooldownToggle);
			HideRow(videoPlayerDropdown);
			HideRow(DraftingDropdown);
			HideRow(ShowDetailAltitudeChartToggle);
			HideRow(ShowNearbyListToggle);
			HideRow(ShowSplitInfoToggle);
			HideRow(EnableSoundsToggle);
			HideRow(EnableLiveSegmentsToggle);
			HideRow(EnableAutoCameraModeSwitchToggle);
			HideRow(LanguageDropdown);
			HideRow(UIScaleDropdown);
			HideRow(RealityLevelDropdown);
			HideRow(UseGlobalBikeToggle);
			HideRow(EnableRideNextToggle);
		}

		#endregion

		#region Filled by the controller

		/// <summary>
		/// The controller calls each pair: the Items call replaces the list and the SelectedItem
		/// call picks an index, both inside Fill so no change reaches the controller.
		/// </summary>
		public void SetVideoQualityItems(string[] items) => FillDropdown(VideoQualityDropdown, items);
		public void SetVideoQualitySelectedItem(int index) => SelectDropdown(VideoQualityDropdown, index);
		public void SetGraphicsQualityItems(string[] items) => FillDropdown(GraphicsQualityDropdown, items);
		public void SetGraphicsQualitySelectedItem(int index) => SelectDropdown(GraphicsQualityDropdown, index);
		public void SetSimulatorPowerItems(string[] items) => FillDropdown(SimulatorPowerDropdown, items);
		public void SetSimulatorPowerSelectedItem(int index) => SelectDropdown(SimulatorPowerDropdown, index);
		public void SetRealityLevelItems(string[] items) => FillDropdown(RealityLevelDropdown, items);
		public void SetRealityLevelSelectedItem(int index) => SelectDropdown(RealityLevelDropdown, index);
		public void SetPowerUnitItems(string[] items) => FillDropdown(PowerUnitDropdown, items);
		public void SetPowerUnitSelectedItem(int index) => SelectDropdown(PowerUnitDropdown, index);
		public void SetRiderCameraDistanceItems(string[] items) => FillDropdown(RiderCameraDistanceDropdown, items);
		public void SetRiderCameraDistanceSelectedItem(int index) => SelectDropdown(RiderCameraDistanceDropdown, index);
		public void SetDraftingItems(string[] items) => FillDropdown(DraftingDropdown, items);
		public void SetDraftingSelectedItem(int index) => SelectDropdown(DraftingDropdown, index);
		public void SetGhostRiderCountItems(string[] items) => FillDropdown(GhostRiderCountDropdown, items);
		public void SetGhostRiderCountSelectedItem(int index) => SelectDropdown(GhostRiderCountDropdown, index);
		public void SetVideoPlayerItems(string[] items) => FillDropdown(videoPlayerDropdown, items);
		public void SetVideoPlayerSelectedItem(int index) => SelectDropdown(videoPlayerDropdown, index);
		public void SetLanguageItems(string[] items) => FillDropdown(LanguageDropdown, items);
		public void SetLanguageSelectedItem(int index) => SelectDropdown(LanguageDropdown, index);

		/// <summary>
		/// These switch setters also run inside Fill, so setting IsOn here never calls the
		/// controller back.
		/// </summary>
		public void SetEnableSounds(bool on) => SetSwitch(EnableSoundsToggle, on);
		public void InitializeGlobalBikeToggle(bool on) => SetSwitch(UseGlobalBikeToggle, on);
		public void InitializeSimulatorToggle(bool on) => SetSwitch(SimulatorEnabledToggle, on);
		public void SetRouteAutopause(bool on) => SetSwitch(AutoPauseToggle, on);
		public void SetSaveWarmupCooldown(bool on) => SetSwitch(SaveWarmupCooldownToggle, on);
		public void SetRiderLabelsShown(bool on) => SetSwitch(ShowRiderLabelsToggle, on);
		public void SetAllowPanorama(bool on) => SetSwitch(AllowPanoramaToggle, on);
		public void SetEnableLiveSegments(bool on) => SetSwitch(EnableLiveSegmentsToggle, on);
		public void SetEnableAutoCameraModeSwitch(bool on) => SetSwitch(EnableAutoCameraModeSwitchToggle, on);
		public void SetEnableDetailAltitudeChart(bool on) => SetSwitch(ShowDetailAltitudeChartToggle, on);
		public void SetEnableNearbyList(bool on) => SetSwitch(ShowNearbyListToggle, on);
		public void SetShowSplitInfo(bool on) => SetSwitch(ShowSplitInfoToggle, on);
		public void InitializeShowRouteHashToggle(bool on) => SetSwitch(ShowRouteHashToggle, on);
		public void InitializeRideNextEnableToggle(bool on) => SetSwitch(EnableRideNextToggle, on);

		#endregion
	}
}
