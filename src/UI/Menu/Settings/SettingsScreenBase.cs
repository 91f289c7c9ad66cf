/*
 * Abstract settings screen that builds a title bar with a close button, a vertical-only scroll
 * view that holds the settings view, and a layer for dialogs. Subclasses supply the concrete title
 * and settings views, and CreateScreen picks the desktop or mobile subclass. Awake attaches the
 * SettingsScreenController, and Initialize hands it to the settings view's controller. The hide
 * and workout calls pass through to the settings view. Each subclass sizes the scroll view in
 * LayoutChildren and then starts LayoutInNextFrame, which fits the scroll content to the settings
 * view.
 */
using System.Collections;
using static Sydenor.I18n;
using PeldaRia.UI;
using Sydenor.UI.Factories;
using Sydenor.UI.Dialog;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;

namespace Sydenor.UI.Menu.Settings
{
	public abstract class SettingsScreenBase : ScreenWithBackground
	{
		protected UIScrollView settingsScrollView;
		protected TitleViewBase titleView;
		protected SettingsViewBase settingsView;
		protected DialogsView dialogsView;

		public SettingsScreenController Controller { get; private set; }

		public override float ScreenScale => UserSettings.UIScale;

		protected override void Awake()
		{
			base.Awake();
			Controller = AddComponent<SettingsScreenController>();
		}

		protected abstract TitleViewBase CreateTitleView();
		protected abstract SettingsViewBase CreateSettingsView();

		public static SettingsScreenBase CreateScreen()
		{
			return UIScreen.CreateScreen<SettingsScreenBase, SettingsScreenDesktop, SettingsScreenMobile, SettingsScreenDesktop>();
		}

		protected override void Initialize()
		{
			base.Initialize();

			CloseOnEscape = true;

			titleView = CreateTitleView();
			titleView.SetTitle(Other.Get("menuInRideSettings"));
			// The close button sends the settings view's analytics before closing the screen.
			titleView.CloseButtonAction = () => 
			{ 
				settingsView.Controller.Analytics.Send(); 
				Close(); 
			};

			settingsScrollView = ScrollViewFactory.Create(transform);
			settingsScrollView.name = "settingsScrollView";
			settingsScrollView.SetCornerRadius(16);
			settingsScrollView.MaskChildren = true;
			settingsScrollView.BackgroundColor = Colors.White15;

			// This must come after the scroll view is made, because both subclasses parent the
			// settings view to settingsScrollView.Content.
			settingsView = CreateSettingsView();
			settingsView.Controller.ScreenController = Controller;

			// Only vertical scrolling is kept, so LayoutInNextFrame sizes only the vertical scroll
			// bar.
			settingsScrollView.Horizontal = false;
			Destroy(settingsScrollView.HorizontalScrollBar.gameObject);

			// It is created last, so it starts as the last child and draws over the title and the
			// scroll view.
			dialogsView = UIRect.Create<DialogsView>(transform);
		}

		public LanguageChangeTwoButtonDialog ShowLanguageDialog()
		{
			return dialogsView.ShowDialog<LanguageChangeTwoButtonDialog>();
		}

		public virtual void HideRealityLevelSettings()
		{
			settingsView.HideRealityLevelSettings();
		}

		public virtual void HideVideoPlayersSettings()
		{
			settingsView.HideVideoPlayerSettings();
		}

		public virtual void HideGhostRidersSettings()
		{
			settingsView.HideGhostRidersSettings();
		}

		public void SetWorkoutSpecificSettings()
		{
			// The flag goes on the controller, where the desktop layout and navigation read it to
			// choose the shorter workout list.
			Controller.Workout = true;
			settingsView.SetWorkoutSpecificSettings();
		}

		public virtual void HideLanguage()
		{
			settingsView.HideLanguage();
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			titleView.Width = Width;
			titleView.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);

			dialogsView.Size = Size;
			dialogsView.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
		}

		/// <summary>
		/// This waits until the frame ends, then sets the scroll content height to the settings
		/// view's height so the scroll range matches the rows.
		/// </summary>
		protected IEnumerator LayoutInNextFrame()
		{
			yield return new UnityEngine.WaitForEndOfFrame();

			settingsView.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);
			settingsScrollView.Content.Height = settingsView.Height;
			settingsScrollView.VerticalScrollBar.Height = settingsScrollView.Height;
		}
	}
}
