/*
 * XML-serializable distance and time pair for a split, with time exposed both as seconds and as a
 * TimeSpan.
 */
using System;
using System.Xml.Serialization;

namespace Sydenor.Backend.Activity.OldModel
{
	public class TrackRecordSplit
	{
		private double time;
		private double dist;

		[XmlAttribute("dist")]
		public double Distance
		{
			get => dist;
			set => dist = value;
		}


		/// <summary>
		/// XmlSerializer needs a public parameterless constructor to create instances.
		/// </summary>
		public TrackRecordSplit()
		{
		}

		/// <summary>
		/// Takes distance first and then time.
		/// </summary>
		public TrackRecordSplit(double dst, double tm)
		{
			time = tm;
			dist = dst;
		}

		[XmlAttribute("time")]
		public double TimeInSeconds
		{
			get => time;
			set => time = value;
		}

		[XmlIgnore]
		public TimeSpan Time
		{
			get => TimeSpan.FromSeconds(time);
			set => time = value.TotalSeconds;
		}
	}
}
