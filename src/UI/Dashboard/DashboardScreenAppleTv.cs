namespace Sydenor.UI.Dashboard
{
	/// <summary>
	/// TV dashboard: the desktop dashboard with its remote navigation; as the start-up screen of the
	/// TV app, the back button leaves the app for the home screen.
	/// </summary>
	public class DashboardScreenAppleTv : DashboardScreenDesktop
	{
		public override bool NavigateToHome => true;
	}
}
