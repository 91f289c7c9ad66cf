namespace Sydenor.UI.Braze
{
	/// <summary>
	/// Life cycle of a Braze adapter; only Ready lets events and sessions through.
	/// </summary>
	public enum BrazeAdapterState
	{
		None,
		Initializing,
		InitializationFailed,
		Ready
	}
}
