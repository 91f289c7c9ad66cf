/*
 * Mobile settings screen that uses the mobile title and settings views. The scroll view is 768
 * wide and sits just below the title bar. Its height is the screen height minus the title height
 * minus 50.
 */
using PeldaRia.UI;
using Sydenor.UI.Common.Title;

namespace Sydenor.UI.Menu.Settings
{
	public class SettingsScreenMobile : SettingsScreenBase
	{
		protected override SettingsViewBase CreateSettingsView()
		{
			return UIRect.Create<SettingsViewMobile>(settingsScrollView.Content.transform);
		}

		protected override TitleViewBase CreateTitleView()
		{
			return UIRect.Create<TitleViewMobile>(transform);
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			settingsScrollView.Width = 768;
			// For example, a 1000-high screen with a 100-high title gives a scroll height of 1000
			// - 100 - 50 = 850.
			settingsScrollView.Height = Height - titleView.GetHeight() - 50;
			settingsScrollView.Layout(0.5f, 0, 0.5f, 0, 0, titleView.GetHeight(), 0, 0);
			settingsScrollView.Content.Width = settingsScrollView.Width;

			StartCoroutine(LayoutInNextFrame());
		}
	}
}
