/*
 * Desktop settings screen that adds directional navigation over its controls. The navigation graph
 * is rebuilt when the settings view asks for it, when the number of open dialogs changes, and when
 * the reality-level settings are hidden. While a dialog is open, the graph links only the dialog
 * buttons. Otherwise it chains the visible settings controls top to bottom. Right on each control
 * jumps to the close button, and the chain wraps from the last control back to the close button.
 * Layout fixes the scroll view at 500 wide and centres it.
 */
using UnityEngine;
using PeldaRia.UI;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Dialog;

namespace Sydenor.UI.Menu.Settings
{
	public class SettingsScreenDesktop : SettingsScreenBase
	{
		/// <summary>
		/// This is created in Initialize. UpdateNavigation does nothing while it is disabled.
		/// </summary>
		private UINavigation navigation;

		protected override TitleViewBase CreateTitleView()
		{
			return UIRect.Create<TitleViewDesktop>(transform);
		}

		protected override SettingsViewBase CreateSettingsView()
		{
			return UIRect.Create<SettingsViewDesktop>(settingsScrollView.Content.transform);
		}

		protected override void Initialize()
		{
			base.Initialize();

			navigation = AddComponent<UINavigation>();
			navigation.ListLeftUpOverScroll = new Vector2(-128f, -128f);
			navigation.ListRightDownOverScroll = new Vector2(80f, 80f);

			// The settings view's controller calls this when its controls change and the graph
			// must be rebuilt.
			settingsView.Controller.NavigationInit = UpdateNavigation;

			// make dialogs top most so when some dialog is displayed we can disable all control except those displayed
			dialogsView.SetAsLastSibling();
			// Each time the dialog count changes, the graph switches between the dialog-only graph
			// and the settings graph.
			dialogsView.NumberOfDialogsChanged = UpdateNavigation;
		}

		public override void HideRealityLevelSettings()
		{
			base.HideRealityLevelSettings();

			// We want to update even if navigation is disabled
			UpdateNavigation();
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			settingsScrollView.Width = 500;
			// A workout uses a fixed height of 356. Otherwise, a screen 1080 high gives 1080 - 192
			// = 888.
			settingsScrollView.Height = Controller.Workout ? 356 : Height - 192;
			settingsScrollView.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
			settingsScrollView.Content.Width = settingsScrollView.Width;

			// The coroutine starts on every layout pass, so the settings view and scroll content
			// are resized at the end of that frame.
			StartCoroutine(LayoutInNextFrame());
		}

		private void UpdateNavigation()
		{
			// If we do not want to access this ui, we just update and that's it
			if (!navigation.enabled)
				return;

			// Clearing first drops the nodes from the last build, which may name controls that are
			// now hidden.
			navigation.Clear();
			Node backButton;
			// backButton is assigned only in the two settings branches. The dialog branch returns
			// before Default is set.
			Node lastNode = null;

			// Since dialog buttons are positioned below screen it's impossible to
			// click them, so we just rebuild navigation and focus dialog
			// if some dialogs appear
			if (dialogsView.IsAnyDialogDisplayed)
			{
				// Add all dialogs nodes to davigation and connect them
				Node dialogNode0 = navigation.Add(dialogsView.GetDialog(0).MainButton.ButtonComponent);
				// The first and the last dialog's main buttons are added. With one dialog open,
				// index 0 and count - 1 are the same dialog.
				Node dialogNode1 = navigation.Add(dialogsView.GetDialog(dialogsView.GetDialogsCount() - 1).MainButton.ButtonComponent);

				NavigationNodesFactory.CreateDialogsNavigation(navigation, dialogsView, dialogNode0, dialogNode1);

				navigation.UpdateTopology();

				return;
			}

			// Full settings list. A node is null when its control is absent for the sport profile
			// or capability, and the ?? chains below step over null nodes.
			if (!Controller.Workout)
			{
				Node closeButtonNode = navigation.Add(titleView.CloseButton.ButtonComponent);
				Node powerUnitNode = settingsView.Controller.CurrentSportProfile == SportProfile.Cycling ? navigation.Add(settingsView.PowerUnitDropdown.ButtonComponent) : null;
				Node toggleAutoPauseNode = navigation.Add(settingsView.AutoPauseToggle.ToggleComponent);
				Node toggleSaveWarmupCooldownNode = navigation.Add(settingsView.SaveWarmupCooldownToggle.ToggleComponent);
				Node sliderCameraDistanceNode = navigation.Add(settingsView.RiderCameraDistanceDropdown.ButtonComponent);
				Node graphicsQualityNode = navigation.Add(settingsView.GraphicsQualityDropdown.ButtonComponent);
				Node videoPlayerDropDownNode = settingsView.videoPlayerDropdown != null ? navigation.Add(settingsView.videoPlayerDropdown.ButtonComponent) : null;
				Node videoQualityNode = navigation.Add(settingsView.VideoQualityDropdown.ButtonComponent);
				Node draftingDropdownNode = settingsView.Controller.CurrentSportProfile == SportProfile.Cycling ? navigation.Add(settingsView.DraftingDropdown.ButtonComponent) : null;
				Node toggleShowRiderLabelsNode = navigation.Add(settingsView.ShowRiderLabelsToggle.ToggleComponent);
				Node toggleShowDetailAltitudeChartNode = navigation.Add(settingsView.ShowDetailAltitudeChartToggle.ToggleComponent);
				Node toggleShowNearbyListNode = navigation.Add(settingsView.ShowNearbyListToggle.ToggleComponent);
				Node toggleShowSplitInfoNode = navigation.Add(settingsView.ShowSplitInfoToggle.ToggleComponent);
				Node toggleSoundsNode = navigation.Add(settingsView.EnableSoundsToggle.ToggleComponent);
				Node togglePanoramaNode = navigation.Add(settingsView.AllowPanoramaToggle.ToggleComponent);
				Node toggleLiveSegmentsNode = settingsView.ActiveSportProfile == SportProfile.Cycling ? navigation.Add(settingsView.EnableLiveSegmentsToggle.ToggleComponent) : null;
				Node enableAutoCameraModeSwitchNode = navigation.Add(settingsView.EnableAutoCameraModeSwitchToggle.ToggleComponent);
				Node languageDropdownNode = settingsView.LanguageDropdown != null ? navigation.Add(settingsView.LanguageDropdown.ButtonComponent) : null;
				Node UIScaleNode = navigation.Add(settingsView.UIScaleDropdown.ButtonComponent);
				Node realityLevelToggle = settingsView.RealityLevelDropdown != null && settingsView.Controller.CurrentSportProfile == SportProfile.Cycling ? navigation.Add(settingsView.RealityLevelDropdown.ButtonComponent) : null;
				Node useGlobalBikeNode = settingsView.Controller.CanChangeBikeSource ? navigation.Add(settingsView.UseGlobalBikeToggle.ToggleComponent) : null;
				Node ghostRiderCountNode = settingsView.GhostRiderCountDropdown != null && settingsView.ActiveSportProfile == SportProfile.Cycling ? navigation.Add(settingsView.GhostRiderCountDropdown.ButtonComponent) : null;
				Node simulatorEnabledNode = settingsView.Controller.CanUseSimulators ? navigation.Add(settingsView.SimulatorEnabledToggle.ToggleComponent) : null;
				Node simulatorPowerNode = settingsView.Controller.CanUseSimulators ? navigation.Add(settingsView.SimulatorPowerDropdown.ButtonComponent) : null;
				Node showRouteHashNode = settingsView.Controller.CanShowRouteHash ? navigation.Add(settingsView.ShowRouteHashToggle.ToggleComponent) : null;
				Node rideNextEnabledNode = navigation.Add(settingsView.EnableRideNextToggle.ToggleComponent);

				// This is the node that Up from the close button reaches, so moving up from the
				// top wraps to the bottom.
				lastNode = rideNextEnabledNode ?? showRouteHashNode ?? useGlobalBikeNode ?? realityLevelToggle ?? UIScaleNode;

				//backButton
				backButton = closeButtonNode;
				// For a cycling profile, Left and Down from the close button go to the power-unit
				// dropdown. For any other profile they go to the auto-pause toggle.
				closeButtonNode.Left(powerUnitNode ?? toggleAutoPauseNode).Down(powerUnitNode ?? toggleAutoPauseNode).Up(lastNode);
				toggleAutoPauseNode?.Right(backButton).Down(toggleSaveWarmupCooldownNode).Up(powerUnitNode ?? backButton);
				toggleSaveWarmupCooldownNode.Right(backButton).Down(sliderCameraDistanceNode).Up(toggleAutoPauseNode);
				// When it is present, power unit sits between the close button and auto pause,
				// which is why auto pause's Up falls back to the close button.
				powerUnitNode?.Right(backButton).Down(toggleAutoPauseNode).Up(backButton);
				sliderCameraDistanceNode.Right(backButton).Down(graphicsQualityNode).Up(toggleSaveWarmupCooldownNode);
				// Each optional node gets a matching fallback on both sides. Without a
				// video-player dropdown, graphics Down goes to video quality, and video quality Up
				// returns to graphics.
				graphicsQualityNode.Right(backButton).Down(videoPlayerDropDownNode ?? videoQualityNode).Up(sliderCameraDistanceNode);
				videoPlayerDropDownNode?.Right(backButton).Down(videoQualityNode).Up(graphicsQualityNode);
				videoQualityNode.Right(backButton).Down(draftingDropdownNode ?? toggleShowRiderLabelsNode).Up(videoPlayerDropDownNode ?? graphicsQualityNode);
				draftingDropdownNode?.Right(backButton).Down(toggleShowRiderLabelsNode).Up(videoQualityNode);
				toggleShowRiderLabelsNode.Right(backButton).Down(toggleShowDetailAltitudeChartNode).Up(draftingDropdownNode ?? videoQualityNode);
				toggleShowDetailAltitudeChartNode.Right(backButton).Down(toggleShowNearbyListNode).Up(toggleShowRiderLabelsNode);
				toggleShowNearbyListNode.Right(backButton).Down(toggleShowSplitInfoNode).Up(toggleShowDetailAltitudeChartNode);
				toggleShowSplitInfoNode.Right(backButton).Down(toggleSoundsNode).Up(toggleShowNearbyListNode);
				toggleSoundsNode.Right(backButton).Down(togglePanoramaNode).Up(toggleShowSplitInfoNode);
				togglePanoramaNode.Right(backButton).Down(toggleLiveSegmentsNode ?? enableAutoCameraModeSwitchNode).Up(toggleSoundsNode);
				toggleLiveSegmentsNode?.Right(backButton).Down(enableAutoCameraModeSwitchNode).Up(togglePanoramaNode);
				enableAutoCameraModeSwitchNode.Right(backButton).Down(languageDropdownNode ?? UIScaleNode).Up(toggleLiveSegmentsNode ?? togglePanoramaNode);
				languageDropdownNode?.Right(backButton).Down(UIScaleNode).Up(enableAutoCameraModeSwitchNode);
				// Below UI scale comes the first present node of reality level, global bike and
				// ghost riders.
				UIScaleNode.Right(backButton).Down(realityLevelToggle ?? useGlobalBikeNode ?? ghostRiderCountNode).Up(languageDropdownNode ?? enableAutoCameraModeSwitchNode);
				realityLevelToggle?.Right(backButton).Down(useGlobalBikeNode ?? ghostRiderCountNode).Up(UIScaleNode);
				useGlobalBikeNode?.Right(backButton).Down(ghostRiderCountNode).Up(realityLevelToggle ?? UIScaleNode);
				// Tail nodes fall through to the close button when nothing follows them. For
				// example, if CanShowRouteHash is false, simulator power Down goes to ride-next,
				// and ride-next Up comes back to simulator power.
				ghostRiderCountNode?.Right(backButton).Down(simulatorEnabledNode ?? simulatorPowerNode ?? showRouteHashNode ?? rideNextEnabledNode ?? backButton).Up(useGlobalBikeNode ?? realityLevelToggle ?? UIScaleNode);
				simulatorEnabledNode?.Right(backButton).Down(simulatorPowerNode ?? showRouteHashNode ?? rideNextEnabledNode ?? backButton).Up(ghostRiderCountNode ?? useGlobalBikeNode ?? realityLevelToggle ?? UIScaleNode);
				simulatorPowerNode?.Right(backButton).Down(showRouteHashNode ?? rideNextEnabledNode ?? backButton).Up(simulatorEnabledNode ?? ghostRiderCountNode ?? useGlobalBikeNode ?? realityLevelToggle ?? UIScaleNode);
				showRouteHashNode?.Right(backButton).Down(rideNextEnabledNode ?? backButton).Up(simulatorPowerNode ?? simulatorEnabledNode ?? ghostRiderCountNode ?? useGlobalBikeNode ?? realityLevelToggle ?? UIScaleNode);
				rideNextEnabledNode?.Right(backButton).Down(backButton).Up(showRouteHashNode ?? simulatorPowerNode ?? simulatorEnabledNode ?? ghostRiderCountNode ?? useGlobalBikeNode ?? realityLevelToggle ?? UIScaleNode);
			}
			else
			{
				Node closeButtonNode = navigation.Add(titleView.CloseButton.ButtonComponent);
				Node toggleAutoPauseNode = navigation.Add(settingsView.AutoPauseToggle.ToggleComponent);
				Node sliderCameraDistanceNode = navigation.Add(settingsView.RiderCameraDistanceDropdown.ButtonComponent);
				Node graphicsQualityNode = navigation.Add(settingsView.GraphicsQualityDropdown.ButtonComponent);
				Node videoQualityNode = navigation.Add(settingsView.VideoQualityDropdown.ButtonComponent);
				Node toggleShowRiderLabelsNode = navigation.Add(settingsView.ShowRiderLabelsToggle.ToggleComponent);
				Node togglePanoramaNode = navigation.Add(settingsView.AllowPanoramaToggle.ToggleComponent);
				Node ghostRiderCountNode = settingsView.GhostRiderCountDropdown != null ? navigation.Add(settingsView.GhostRiderCountDropdown.ButtonComponent) : null;
				Node simulatorEnabledNode = settingsView.Controller.CanUseSimulators ? navigation.Add(settingsView.SimulatorEnabledToggle.ToggleComponent) : null;
				Node simulatorPowerNode = settingsView.Controller.CanUseSimulators ? navigation.Add(settingsView.SimulatorPowerDropdown.ButtonComponent) : null;
				Node showRouteHashNode = settingsView.Controller.CanShowRouteHash ? navigation.Add(settingsView.ShowRouteHashToggle.ToggleComponent) : null;

				// If none of the optional nodes exist, the panorama toggle is the last node.
				lastNode = showRouteHashNode ?? simulatorPowerNode ?? simulatorEnabledNode ?? ghostRiderCountNode ?? togglePanoramaNode;

				//backButton
				backButton = closeButtonNode;
				closeButtonNode.Left(toggleAutoPauseNode).Down(toggleAutoPauseNode).Up(lastNode);
				toggleAutoPauseNode.Right(backButton).Up(backButton).Down(sliderCameraDistanceNode);
				sliderCameraDistanceNode.Right(backButton).Up(toggleAutoPauseNode).Down(graphicsQualityNode);
				graphicsQualityNode.Right(backButton).Up(sliderCameraDistanceNode).Down(videoQualityNode);
				videoQualityNode.Right(backButton).Up(graphicsQualityNode).Down(toggleShowRiderLabelsNode);
				toggleShowRiderLabelsNode.Right(backButton).Up(videoQualityNode).Down(togglePanoramaNode);
				// With no ghost riders, simulators or route hash, panorama Down goes to the close
				// button, and the close button's Up (lastNode) returns to panorama.
				togglePanoramaNode.Right(backButton).Up(toggleShowRiderLabelsNode).Down(ghostRiderCountNode ?? simulatorEnabledNode ?? simulatorPowerNode ?? showRouteHashNode ?? backButton);
				ghostRiderCountNode?.Right(backButton).Up(togglePanoramaNode).Down(simulatorEnabledNode ?? simulatorPowerNode ?? showRouteHashNode ?? backButton);
				simulatorEnabledNode?.Right(backButton).Down(simulatorPowerNode ?? showRouteHashNode ?? backButton).Up(ghostRiderCountNode ?? togglePanoramaNode);
				simulatorPowerNode?.Right(backButton).Down(showRouteHashNode ?? backButton).Up(simulatorEnabledNode ?? ghostRiderCountNode ?? togglePanoramaNode);
				showRouteHashNode?.Right(backButton).Down(backButton).Up(simulatorPowerNode ?? simulatorEnabledNode ?? ghostRiderCountNode ?? togglePanoramaNode);
			}

			// In both settings branches, the close button becomes the default node.
			navigation.Default = backButton;
			navigation.UpdateTopology();
		}
	}
}
