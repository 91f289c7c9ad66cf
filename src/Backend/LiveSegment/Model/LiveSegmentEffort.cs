/*
 * App-side effort: its type, elapsed time, optional date and the name.
 */
using System;

namespace Sydenor.Backend.LiveSegment.Model
{
	public class LiveSegmentEffort
	{
		public EffortType Type { get; set; }
		public TimeSpan Time { get; set; }
		public DateTimeOffset? Date { get; set; }
		public string Name { get; set; }
	}
}
