namespace Sydenor.Backend.LiveSegment.Model
{
	/// <summary>
	/// Kind of a segment effort: the men's best (KOM), the women's best (QOM) or the rider's own
	/// best (PR).
	/// </summary>
	public enum EffortType
	{
		Unknown,
		Kom,
		Qom,
		Pr
	}
}
