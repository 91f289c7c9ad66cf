namespace Sydenor.UI.Dashboard
{
	/// <summary>
	/// TV dashboard: the desktop dashboard with its remote navigation.
	/// </summary>
	public class DashboardScreenAppleTv : DashboardScreenDesktop
	{
	}
}
