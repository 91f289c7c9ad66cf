/*
 * Builds and drives a debug overlay strip that shows memory, career info, frame-rate and quality
 * text, plus two red flags whose visibility is set from outside. Awake attaches a
 * DebugBarViewController, and Initialize then creates every child and wires several buttons and
 * the slider straight to that controller's methods, so the controller must already exist. Tapping
 * the bar expands it to FullDebugBarHeight and reveals a row of action buttons. The close button,
 * and the cache, memory and LMW buttons, collapse it back to CompactDebugBarHeight. LayoutChildren
 * chains the action buttons left to right, each one placed from the previous button's Right edge.
 */
using PeldaRia.UI;
using Sydenor.UI.Factories;

using UnityEngine;

namespace Sydenor.UI.DebugBar
{
	public class DebugBarView : UIView
	{
		/// <summary>
		/// Height of the collapsed bar; it is also reused as the height of the text labels and the
		/// warning pill, and as an offset for the expanded button row.
		/// </summary>
		const int CompactDebugBarHeight = 15;
		const int FullDebugBarHeight = 60;

		/// <summary>
		/// Created in Awake and used in Initialize, ShowSpaciousDebugBar and UpdateSimState, so
		/// none of those may run before Awake.
		/// </summary>
		private DebugBarViewController controller;
		private UILabel careerInfoLabel;
		private UILabel fpsLabel;
		private UILabel qualityLabel;
		private UILabel memoryLabel;
		private UILabel realityLevelModifiedLabel;
		private UILabel routeDistanceModifiedLabel;
		private UIView lowMemoryWarningView;
		private UILabel lowMemoryWarningLabel;
		/// <summary>
		/// A plain Unity Button added to this view itself, so a tap anywhere on the bar that no
		/// child button takes expands it.
		/// </summary>
		private UnityEngine.UI.Button debugBarButton;
		private UIButton cacheButton;
		private UIButton simulatorSwitch;
		private UISlider simulatorPowerSlider;
		private UIButton closeButton;
		private UIButton simLmwButton;
		private UIButton memoryButton;
		private UIButton notificationButton;
		private UIButton productNewsTestButton;
		private UIButton productNewsWipeButton;
		private UIButton careerLevelPlus;
		private UIButton careerLevelMinus;

		/// <summary>
		/// Raised after the bar collapses; a null value simply means nobody listens.
		/// </summary>
		public System.Action CacheButtonClicked { get; set; }
		public System.Action MemoryButtonClicked { get; set; }
		public System.Action SimulateLmwButton { get; set; }
		

		protected override void Awake ()
		{
			base.Awake();
			// Added here rather than in Initialize because Initialize binds notificationButton,
			// simulatorSwitch, the slider and the career buttons to this instance.
			controller = AddComponent<DebugBarViewController>();
		}

		protected override void Initialize()
		{
			base.Initialize();
			BackgroundColor = Colors.Black50;

			careerInfoLabel = UIRect.Create<UILabel>(transform, "careerInfoLabel");
			careerInfoLabel.Alignment = TextAnchor.MiddleCenter;
			careerInfoLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            careerInfoLabel.Color = Color.white;
			careerInfoLabel.FontSize = 12;
			careerInfoLabel.Height = CompactDebugBarHeight;

			fpsLabel = UIRect.Create<UILabel>(transform, "fpsLabel");
			fpsLabel.Alignment = TextAnchor.MiddleRight;
			fpsLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
			fpsLabel.Color = Color.white;
			fpsLabel.FontSize = 12;
			fpsLabel.Height = CompactDebugBarHeight;

			qualityLabel = UIRect.Create<UILabel>(transform, "qualityLabel");
			qualityLabel.Alignment = TextAnchor.MiddleRight;
			qualityLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
			qualityLabel.Color = Color.white;
			qualityLabel.FontSize = 12;
			qualityLabel.Height = CompactDebugBarHeight;

			memoryLabel = UIRect.Create<UILabel>(transform, "memoryLabel");
			memoryLabel.Alignment = TextAnchor.MiddleLeft;
			memoryLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
			memoryLabel.Color = Color.white;
			memoryLabel.FontSize = 12;
			memoryLabel.Height = CompactDebugBarHeight;

			realityLevelModifiedLabel = UIRect.Create<UILabel>(transform, "realityLevelModifiedLabel");
			realityLevelModifiedLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
			realityLevelModifiedLabel.Color = Color.red;
			realityLevelModifiedLabel.FontSize = 12;
			// The text is fixed before TrimSize, so the label is sized to this string and keeps
			// that size.
			realityLevelModifiedLabel.Text = "Reality level!";
			realityLevelModifiedLabel.TrimSize();
			realityLevelModifiedLabel.Hidden = true;

			routeDistanceModifiedLabel = UIRect.Create<UILabel>(transform, "routeDistanceModifiedLabel");
			routeDistanceModifiedLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
			routeDistanceModifiedLabel.Color = Color.red;
			routeDistanceModifiedLabel.FontSize = 12;
			routeDistanceModifiedLabel.Text = "Route distance!";
			routeDistanceModifiedLabel.TrimSize();
			routeDistanceModifiedLabel.Hidden = true;

			lowMemoryWarningView = UIRect.Create<UIView>(transform, "lowMemoryWarningView");
			lowMemoryWarningView.Height = CompactDebugBarHeight;
			// A radius of float.MaxValue presumably rounds the ends fully into a pill, whatever
			// width LayoutChildren gives the view.
			lowMemoryWarningView.SetCornerRadius(float.MaxValue);
			lowMemoryWarningView.BackgroundColor = Color.red;
			// Starts invisible; only ShowLowMemoryWarning animates it in.
			lowMemoryWarningView.Alpha = 0;

			// Parented to the warning view rather than to the bar, so it fades with the view's
			// alpha and is centred in the view's own space.
			lowMemoryWarningLabel = UIRect.Create<UILabel>(lowMemoryWarningView.transform);
			lowMemoryWarningLabel.name = "lowMemoryWarningLabel";
			lowMemoryWarningLabel.Text = "LOW MEMORY WARNING";
			lowMemoryWarningLabel.Alignment = TextAnchor.MiddleCenter;
			lowMemoryWarningLabel.Color = Color.white;
			lowMemoryWarningLabel.FontSize = 10;
			lowMemoryWarningLabel.TrimSize();

			debugBarButton = AddComponent<UnityEngine.UI.Button>();
			debugBarButton.onClick.AddListener(() =>
			{
				ShowSpaciousDebugBar();
			});

			// Each action button below starts hidden and is revealed only by ShowSpaciousDebugBar.
			cacheButton = ButtonFactory.CreateWhite(transform, "Cache", null, ButtonSize.Small, ButtonStyle.Plain);
			cacheButton.name = "cacheButton";
			cacheButton.MinWidth = 0;
			cacheButton.SetPreferredWidth();
			cacheButton.OnClick.AddListener(OnCacheButtonClick);
			cacheButton.Hidden = true;

			memoryButton = ButtonFactory.CreateWhite(transform, "Memory", null, ButtonSize.Small, ButtonStyle.Plain);
            memoryButton.name = "memoryButton";
            memoryButton.MinWidth = 0;
            memoryButton.SetPreferredWidth();
            memoryButton.OnClick.AddListener(OnMemorButtonClick);
			memoryButton.Hidden = true;

			simLmwButton = ButtonFactory.CreateWhite(transform, "Simulate LMW", null, ButtonSize.Small, ButtonStyle.Plain);
            simLmwButton.name = "simLmwButton";
            simLmwButton.MinWidth = 0;
            simLmwButton.SetPreferredWidth();
            simLmwButton.OnClick.AddListener(OnLMWSimuButtonClick);
			simLmwButton.Hidden = true;

			notificationButton = ButtonFactory.CreateWhite(transform, "Notification", null, ButtonSize.Small, ButtonStyle.Plain);
			notificationButton.name = "notificationButton";
			notificationButton.MinWidth = 0;
			notificationButton.SetPreferredWidth();
			notificationButton.OnClick.AddListener(controller.ShowTestNotification);
			notificationButton.Hidden = true;

			// The initial caption is replaced by UpdateSimState with the live state.
			simulatorSwitch = ButtonFactory.CreateWhite(transform, "Simulator: 1000W", null, ButtonSize.Small, ButtonStyle.Plain);
			simulatorSwitch.name = "simulatorSwitch";
			simulatorSwitch.MinWidth = 0;
			simulatorSwitch.SetPreferredWidth();
			simulatorSwitch.OnClick.AddListener (controller.SwitchSimulator);
			simulatorSwitch.Hidden = true;

			simulatorPowerSlider = UIRect.Create<UISlider> (transform);
			simulatorPowerSlider.Size = new Vector2 (60f, 14f);
			simulatorPowerSlider.Background.SetCornerRadius (4f);
			simulatorPowerSlider.Background.BackgroundColor = Colors.White60;
			simulatorPowerSlider.Fill.SetCornerRadius (4f);
			simulatorPowerSlider.Fill.BackgroundColor = Colors.White;
			simulatorPowerSlider.Hidden = true;
			simulatorPowerSlider.Handle.SetCornerRadius (7f);
			// The same listener is detached and re-attached by UpdateSimState when it moves the
			// slider in code.
			simulatorPowerSlider.OnValueChanged.AddListener (controller.SetSimulator);

			// Only tapping this button collapses the bar without raising an event.
			closeButton = ButtonFactory.Create(transform, null, null, ButtonSize.Plain, ButtonStyle.Round);
			closeButton.name = "closeButton";
			closeButton.Size = new Vector2(20, 20);
			closeButton.Image.Size = new Vector2(15, 15);
			closeButton.Icon = Resources.Load<Sprite>("Images/Common/closeOverlay");
			closeButton.BackgroundColor = Colors.Clear;
			closeButton.OnClick.AddListener(() =>
			{
				ShowCompactDebugBar();
			});
			closeButton.Hidden = true;

			// Unlike the action buttons, the two career buttons are not hidden here and are left
			// alone by both expand and collapse; only ShowCareerDetailScreenDebugViews changes
			// them.
			careerLevelPlus = ButtonFactory.CreateWhite(transform, "+", null, ButtonSize.Small, ButtonStyle.Plain);
            careerLevelPlus.name = "careerLevelPlus";
            careerLevelPlus.MinWidth = 30;
			careerLevelPlus.SetPreferredWidth();
			careerLevelPlus.OnClick.AddListener(controller.IncreaseCareerLevel);

			careerLevelMinus = ButtonFactory.CreateWhite(transform, "-", null, ButtonSize.Small, ButtonStyle.Plain);
            careerLevelMinus.name = "careerLevelMinus";
            careerLevelMinus.MinWidth = 30;
			careerLevelMinus.SetPreferredWidth();
			careerLevelMinus.OnClick.AddListener(controller.DecreaseCareerLevel);

			productNewsTestButton = ButtonFactory.CreateWhite(transform, "Braze event", null, ButtonSize.Small, ButtonStyle.Plain);
            productNewsTestButton.name = "productNewsTestButton";        
            productNewsTestButton.MinWidth = 30;        
			productNewsTestButton.SetPreferredWidth();        
			productNewsTestButton.OnClick.AddListener(controller.ShowBrazeInAppMessage);        
			productNewsTestButton.Hidden = true;
			
			productNewsWipeButton = ButtonFactory.CreateWhite(transform, "Braze wipe", null, ButtonSize.Small, ButtonStyle.Plain);
			productNewsWipeButton.name = "productNewsWipeButton";
            productNewsWipeButton.MinWidth = 30;
			productNewsWipeButton.SetPreferredWidth();
			productNewsWipeButton.OnClick.AddListener(controller.WipeBrazeData);
			productNewsWipeButton.Hidden = true;
		}

		/// <summary>
		/// Hides the slider as well, whatever the simulator state, so after collapsing it reappears
		/// only through UpdateSimState.
		/// </summary>
		private void ShowCompactDebugBar ()
		{
			SetSizeAnimated(new Vector2(Width, CompactDebugBarHeight), 0.2f);
			closeButton.Hidden = true;
			simLmwButton.Hidden = true;
			cacheButton.Hidden = true;
			memoryButton.Hidden = true;
			notificationButton.Hidden = true;
			productNewsTestButton.Hidden = true;
			productNewsWipeButton.Hidden = true;
			simulatorSwitch.Hidden = true;
			simulatorPowerSlider.Hidden = true;
		}

		/// <summary>
		/// The slider is not unhidden here; its visibility is left to UpdateSimState, which decides
		/// it from the simulator state after InitSimulator is called below.
		/// </summary>
		public void ShowSpaciousDebugBar ()
		{
			SetSizeAnimated(new Vector2(Width, FullDebugBarHeight), 0.2f);
			closeButton.Hidden = false;
			simLmwButton.Hidden = false;
			cacheButton.Hidden = false;
			memoryButton.Hidden = false;
			productNewsTestButton.Hidden = false;
			notificationButton.Hidden = false;
			productNewsWipeButton.Hidden = false;
			simulatorSwitch.Hidden = false;

			controller.InitSimulator ();
		}

		public void SetFps(string text)
		{
			fpsLabel.Text = text;
		}

		public void SetQuality(string text)
		{
			qualityLabel.Text = text;
		}

		public void SetRam(string text)
		{
			memoryLabel.Text = text;
		}

		/// <summary>
		/// Toggles Active, whereas Initialize sets Hidden.
		/// </summary>
		public void ShowRealityLevelModified(bool show)
		{
			realityLevelModifiedLabel.Active = show;
		}

		public void ShowRouteDistanceModified(bool show)
		{
			routeDistanceModifiedLabel.Active = show;
		}

		public void SetCareerInfo(string text)
		{
			careerInfoLabel.Text = text;
		}

		/// <summary>
		/// Stops any running fade and resets alpha to 0, so a repeated call restarts the sequence
		/// instead of stacking a second one.
		/// </summary>
		public void ShowLowMemoryWarning()
		{
			lowMemoryWarningView.StopAlphaAnimation();
			lowMemoryWarningView.Alpha = 0;

			// Captured by the local function and shared by every animation callback in one
			// sequence.
			int counter = 0;

			// Each call flips alpha between 0 and 1 over 0.3 s and calls itself again when the
			// fade finishes. Calls 1 to 10 animate (0 to 1, 1 to 0, and so on), which gives five
			// flashes over about 3 s, and call 11 pins alpha at 0.
			void FlashLowMemoryWarning()
			{
				counter += 1;

				if (counter < 11)
				{
					// 1 - Alpha flips the target: from 0 it goes to 1, from 1 back to 0.
					lowMemoryWarningView.SetAlphaAnimated(1 - lowMemoryWarningView.Alpha, 0.3f, () =>
					{
						FlashLowMemoryWarning();
					});
				}
				else
				{
					lowMemoryWarningView.Alpha = 0;
				}
			}

			FlashLowMemoryWarning();
		}

		public void ShowCareerDetailScreenDebugViews(bool show)
		{
			careerLevelPlus.Hidden = !show;
			careerLevelMinus.Hidden = !show;
		}

		/// <summary>
		/// Runs on each layout pass, so positions that depend on Height follow the animated expand
		/// and collapse.
		/// </summary>
		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			memoryLabel   .Layout(0, 0, 0, 0, 20, 0, 0, 0);
			careerInfoLabel.Layout(0, 0, 0, 0, 300, 0, 0, 0);

			fpsLabel          .Layout(1, 0, 1, 0, 0, 0, 20, 0);
			qualityLabel      .Layout(1, 0, 1, 0, 0, 0, 60, 0);
			realityLevelModifiedLabel.Layout(1, 0, 1, 0, 0, 0, 100, 0);
			routeDistanceModifiedLabel.Layout(1, 0, 1, 0, 0, 0, 180, 0);

            // memoryButton sits 15 from the left. Each later button starts at the previous one's
            // Right + 15, so this order fixes the row order, and a hidden button still keeps its
            // slot.
            memoryButton.Layout(0, 0.5f, 0, 0.5f, 15, CompactDebugBarHeight, 0, 0);
			cacheButton        .Layout(0, 0.5f, 0, 0.5f, memoryButton.Right + 15, CompactDebugBarHeight, 0, 0);
			simLmwButton.Layout(0, 0.5f, 0, 0.5f, cacheButton.Right + 15, CompactDebugBarHeight, 0, 0);
			productNewsTestButton.Layout(0, 0.5f, 0, 0.5f, simLmwButton.Right + 15, CompactDebugBarHeight, 0, 0);
			productNewsWipeButton.Layout(0, 0.5f, 0, 0.5f, productNewsTestButton.Right + 15, CompactDebugBarHeight, 0, 0);
			notificationButton.Layout (0, 0.5f, 0, 0.5f, productNewsWipeButton.Right + 15, CompactDebugBarHeight, 0, 0);
			simulatorSwitch    .Layout(0, 0.5f, 0, 0.5f, notificationButton.Right + 15, CompactDebugBarHeight, 0, 0);
			// Only a 5 gap here, which keeps the slider next to the switch it belongs to.
			simulatorPowerSlider .Layout (0, 0.5f, 0, 0.5f, simulatorSwitch.Right + 5, CompactDebugBarHeight, 0, 0);
			closeButton        .Layout(1, 0.5f, 1, 0.5f, 0, CompactDebugBarHeight, 20, 0);

			// Label width plus 8 leaves 4 on each side; for example a 120-wide label gives a
			// 128-wide view with the label centred at (64, 7.5) when the view is 15 high.
			lowMemoryWarningView.Width = lowMemoryWarningLabel.Width + 8;
			lowMemoryWarningView.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);

			// Centre set in the parent's local space, so it must follow the width set above.
			lowMemoryWarningLabel.Center = lowMemoryWarningView.Size / 2;

			// The plus button's right edge sits 50 left of the close button, and minus sits 10
			// left of plus; both are centred on the bar's current height.
			careerLevelPlus.Right = closeButton.Left - 50;
			careerLevelPlus.CenterY = Height / 2 ;

			careerLevelMinus.Right = careerLevelPlus.Left - 10;
			careerLevelMinus.CenterY = Height / 2;
		}

		/// <summary>
		/// Collapses before raising the event, so whatever handles the click sees the bar already
		/// shrinking.
		/// </summary>
		private void OnCacheButtonClick()
		{
			ShowCompactDebugBar();
			CacheButtonClicked?.Invoke();
		}

        private void OnMemorButtonClick()
        {
            ShowCompactDebugBar();
            MemoryButtonClicked?.Invoke();
        }

        private void OnLMWSimuButtonClick()
        {
            ShowCompactDebugBar();
            SimulateLmwButton?.Invoke();
        }

		/// <summary>
		/// A value of -1 is checked first and means unavailable whatever enabled says.
		/// overwriteSliderPosition defaults to -1 to mean "leave the slider alone", and 0 counts as
		/// a real position. For example (true, 1000, 0.5f) shows "Simulator: 1000W", reveals the
		/// slider and moves it to 0.5.
		/// </summary>
		public void UpdateSimState(bool enabled, int value = 0, float overwriteSliderPosition = -1f) {
			if (value == -1) {
				simulatorSwitch.Text = "Simulator unavail";
				simulatorPowerSlider.Hidden = true;
			} else if (enabled) {
				simulatorSwitch.Text = string.Format ("Simulator: {0}W", value);
				simulatorPowerSlider.Hidden = false;
				if (overwriteSliderPosition >= 0f) {
					// The listener is removed around the assignment so that moving the slider from
					// code does not call controller.SetSimulator again.
					simulatorPowerSlider.OnValueChanged.RemoveListener (controller.SetSimulator);
					simulatorPowerSlider.Value = overwriteSliderPosition;
					simulatorPowerSlider.OnValueChanged.AddListener (controller.SetSimulator);
				}
			} else {
				simulatorSwitch.Text = "Simulator: OFF";
				simulatorPowerSlider.Hidden = true;
			}
		}
	}
}
