namespace Sydenor.UI.Dashboard
{
	/// <summary>
	/// What the dashboard shows, in the order of its training type toggles: routes, then events.
	/// </summary>
	public enum DashboardTrainingType
	{
		Route,
		OnlineRace
	}
}
