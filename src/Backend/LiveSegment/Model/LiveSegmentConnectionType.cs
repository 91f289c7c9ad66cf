namespace Sydenor.Backend.LiveSegment.Model
{
	/// <summary>
	/// Unset until the segments are loaded. None: no Strava connection, Error: loading failed,
	/// Common (or NonPremium): connected without Strava premium (limited segments), Premium:
	/// connected with it.
	/// </summary>
	public enum LiveSegmentConnectionType
	{
		Unset,
		None,
		Error,
		Common,
		NonPremium = Common,
		Premium
	}
}
