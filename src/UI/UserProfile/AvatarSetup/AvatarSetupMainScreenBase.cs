/*
 * Builds the avatar setup main screen: a vertical scroll view holding one or two headed groups of
 * selector buttons, plus setters that update the text and color swatch on those buttons. Awake
 * attaches the controller, and Initialize reads its sport profile to decide whether the Jersey
 * (Preset) button and the second Bike group exist. Each button passes its SelectorType to
 * controller.OpenSelectorScreen when clicked. The buttons dictionary holds only the buttons that
 * were created, so the Set...Item methods do nothing for absent types. Initialize sets the scroll
 * content height from the group heights, and LayoutChildren stacks the groups using the same
 * GroupTop and GroupSpacing constants.
 */
using System.Collections.Generic;
using Sydenor.UI.RemoteAnalytics;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;
using Color = UnityEngine.Color;

namespace Sydenor.UI.UserProfile.AvatarSetup
{
	public class AvatarSetupMainScreenBase : BaseAvatarSetupScreen
	{
		/// <summary>
		/// Top offset of the first group, and the starting value when Initialize sums the content
		/// height.
		/// </summary>
		private const float GroupTop = 192f;
		/// <summary>
		/// Vertical gap after each group; Initialize adds it once per group, so the content height
		/// includes a gap after the last group.
		/// </summary>
		private const float GroupSpacing = 80f;
		private AvatarSetupMainScreenController controller;

		protected List<AvatarSetupMainScreenButtonGroupView> buttonGroups = new List<AvatarSetupMainScreenButtonGroupView>();

		/// <summary>
		/// Keyed by selector type and filled only with the buttons Initialize created for the
		/// current sport profile.
		/// </summary>
		private Dictionary<AvatarSetupMainScreenController.SelectorType, AvatarSetupMainScreenButton>
			buttons = new Dictionary<AvatarSetupMainScreenController.SelectorType, AvatarSetupMainScreenButton>();
		public override string DisplayName => I18n.Other.Get("avatarSetupTitle").ToUpper();

		protected override void Awake()
		{
			base.Awake();
			// The controller must exist before Initialize runs, because Initialize reads its
			// SelectedSportProfile and hands its OpenSelectorScreen to every button.
			controller = AddComponent<AvatarSetupMainScreenController>();
		}

		protected override void Initialize()
		{
			// Creates a group under the scroll content and sets its headline; callers append the
			// result to buttonGroups, so indexes 0 and 1 are the avatar and bike groups.
			AvatarSetupMainScreenButtonGroupView CreateGroup(string headlineText)
			{
				AvatarSetupMainScreenButtonGroupView buttonGroup = Create<AvatarSetupMainScreenButtonGroupView>(contentScrollView.Content.transform, "group " + headlineText);
				buttonGroup.SetHeadline(headlineText);
				return buttonGroup;
			}
			base.Initialize();

			buttonGroups.Add(CreateGroup(I18n.Other.Get("avatarSetupHeadlineAvatar").ToUpper()));

			// The jersey button exists only for cycling and is created before BodyType, so it
			// comes first in group 0.
			if (controller.SelectedSportProfile == Backend.User.Settings.SportProfile.Cycling)
			{
				buttons[AvatarSetupMainScreenController.SelectorType.Preset] = buttonGroups[0]
					.CreateButton(controller.OpenSelectorScreen, AvatarSetupMainScreenController.SelectorType.Preset, I18n.Other.Get("userProfileModelSetupJerseyTitle"));
				buttons[AvatarSetupMainScreenController.SelectorType.Preset]
					.GetAnalytics().Init("AvatarSetup_ShowJerseySetup", "AvatarSetupMainScreen_OpenSelectorScreen_Jersey");
			}

			buttons[AvatarSetupMainScreenController.SelectorType.BodyType] = buttonGroups[0]
				.CreateButton(controller.OpenSelectorScreen, AvatarSetupMainScreenController.SelectorType.BodyType, I18n.Other.Get("labelGender"));
			buttons[AvatarSetupMainScreenController.SelectorType.BodyType]
				.GetAnalytics().Init("AvatarSetup_ShowBodyTypeSetup", "AvatarSetupMainScreen_OpenSelectorScreen_BodyType");

			// Group 0 is sized after all its buttons exist, so the Height summed below includes
			// them.
			buttonGroups[0].SetPreferredSize();

			// The bike group exists only for cycling; otherwise buttonGroups has one entry and the
			// loop in LayoutChildren does nothing.
			if (controller.SelectedSportProfile == Backend.User.Settings.SportProfile.Cycling)
			{
				buttonGroups.Add(CreateGroup(I18n.Other.Get("avatarSetupHeadlineBike").ToUpper()));

				buttons[AvatarSetupMainScreenController.SelectorType.Bike] = buttonGroups[1]
					.CreateButton(controller.OpenSelectorScreen, AvatarSetupMainScreenController.SelectorType.Bike, I18n.Other.Get("avatarSetupButtonFrame"));
				buttons[AvatarSetupMainScreenController.SelectorType.Bike]
					.GetAnalytics().Init("AvatarSetup_ShowBikeSetup", "AvatarSetupMainScreen_OpenSelectorScreen_Bike");

				buttonGroups[1].SetPreferredSize();
			}

			// Example: groups 200 and 100 high give 192 + (200 + 80) + (100 + 80) = 652.
			float contentScrollViewContentHeight = GroupTop;
			for (int i = 0; i < buttonGroups.Count; i++)
			{
				contentScrollViewContentHeight += buttonGroups[i].Height + GroupSpacing;
			}
			contentScrollView.Content.Height = contentScrollViewContentHeight;
		}

		protected override UIScrollView CreateContentView()
		{
			UIScrollView scrollView = Factories.ScrollViewFactory.Create(transform);
			scrollView.name = "scrollView";

			scrollView.Horizontal = false;
			// Together with Horizontal = false, this leaves a scroll view with no visible scroll
			// bars.
			Destroy(scrollView.VerticalScrollBar.gameObject);

			return scrollView;
		}

		public void InitModel(Backend.User.UserGender gender, Color skinColor, Color presetColor, int presetId, Backend.User.Settings.BikeType bikeType)
		{
			avatarView.InitModel(gender, skinColor, presetColor, presetId, bikeType);
		}

		/// <summary>
		/// Does nothing when the Preset button was never created, as for any non-cycling profile.
		/// </summary>
		public void SetPresetItem(string presetTitle, Color presetColor)
		{
			if (!buttons.ContainsKey(AvatarSetupMainScreenController.SelectorType.Preset))
			{
				return;
			}
			buttons[AvatarSetupMainScreenController.SelectorType.Preset].SetContent(presetTitle, AvatarSetupMainScreenButton.Type.Colored, presetColor);
		}

		/// <summary>
		/// Shown without a swatch, so Color.clear is passed only to fill the argument.
		/// </summary>
		public void SetBikeItem(string bikeTitle)
		{
			if (!buttons.ContainsKey(AvatarSetupMainScreenController.SelectorType.Bike))
			{
				return;
			}
			buttons[AvatarSetupMainScreenController.SelectorType.Bike].SetContent(bikeTitle, AvatarSetupMainScreenButton.Type.Colorless, Color.clear);
		}

		public void SetBodyTypeItem(string bodyTypeTitle, Color bodyTypeColor)
		{
			if (!buttons.ContainsKey(AvatarSetupMainScreenController.SelectorType.BodyType))
			{
				return;
			}
			buttons[AvatarSetupMainScreenController.SelectorType.BodyType].SetContent(bodyTypeTitle, AvatarSetupMainScreenButton.Type.Colored, bodyTypeColor);
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			// With no groups there is nothing to position.
			if (buttonGroups.Count > 0)
			{
				buttonGroups[0].Top = GroupTop;
				buttonGroups[0].Width = contentScrollView.Width;

				for (int i = 1; i < buttonGroups.Count; i++)
				{
					// Each later group sits GroupSpacing below the previous group's actual bottom,
					// so changing a group's height moves the groups after it.
					buttonGroups[i].Top = GroupSpacing + buttonGroups[i - 1].Bottom;
					buttonGroups[i].Width = contentScrollView.Width;
				}
			}
		}
	}
}
