/*
 * Adds focus navigation to the mandatory data waiting screen. While loading, focus and the default
 * node are cleared. When retry is shown, the quit and retry buttons form a two-node horizontal row
 * with quit as the default.
 */
namespace Sydenor.UI.Dashboard
{
	using Sydenor.UI.Common.Navigation;

	public class MandatoryDataWaitingScreenWithNavigation : MandatoryDataWaitingScreen
	{
		private UINavigation navigation;

		protected override void Initialize()
		{
			base.Initialize();
			navigation = AddComponent<UINavigation>();
		}

		protected override void Start()
		{
			base.Start();
			UpdateNavigation();
		}

		public override void ShowLoading()
		{
			base.ShowLoading();
			navigation.Deselect();
			// No default node exists while loading, because the buttons are hidden.
			navigation.Default = null;
		}

		public override void ShowRetry()
		{
			base.ShowRetry();
			UpdateNavigation();
		}

		private void UpdateNavigation()
		{
			// Clearing first keeps repeated retries from adding duplicate nodes.
			navigation.Clear();

			Node quit = navigation.Add(errorView.QuitButton.ButtonComponent, null, true);
			Node retry = navigation.Add(errorView.RetryButton.ButtonComponent);
			quit.Right(retry);
			retry.Left(quit);

			navigation.Default = quit;
			navigation.UpdateTopology();
		}
	}
}
