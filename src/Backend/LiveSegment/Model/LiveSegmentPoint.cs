/*
 * One sample along a segment: distance along it and the KOM, QOM and PR times there.
 */
using System;

namespace Sydenor.Backend.LiveSegment.Model
{
	public class LiveSegmentPoint
	{
		public double DistanceMeter { get; set; }
		public TimeSpan KomTime { get; set; }
		public TimeSpan QomTime { get; set; }
		public TimeSpan PrTime { get; set; }
	}
}
