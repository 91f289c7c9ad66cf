/*
 * App-side segment produced by LiveSegmentConvertor.Convert or by the mock data; the constructor
 * starts Efforts and Points as empty lists, which the convertor then replaces with its own sorted
 * lists.
 */
using System.Collections.Generic;
using Sydenor.Backend.Common.Model;

namespace Sydenor.Backend.LiveSegment.Model
{
	public class LiveSegmentItem
	{
		public long SegmentId { get; set; }
		public string Name { get; set; }
		public double Length { get; set; }
		public int Ascent { get; set; }
		public double AverageGrade { get; set; }
		public List<LiveSegmentEffort> Efforts { get; set; }
		public GpsLocation Start { get; set; }
		public GpsLocation End { get; set; }
		public List<LiveSegmentPoint> Points { get; set; }
		
		public LiveSegmentItem()
		{
			Efforts = new List<LiveSegmentEffort>();
			Points = new List<LiveSegmentPoint>();
		}
	}
}
