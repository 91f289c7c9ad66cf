/*
 * Addresses of the devices that supply each measurement, one list per role.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Activity
{
	public class SourcesData
	{
		/// <summary>
		/// A list is null when the device set has no source for that role or when the set type does
		/// not fill it.
		/// </summary>
		[DataMember(Name = "cad")]
		public List<string> Cadence;

		[DataMember(Name = "spd")]
		public List<string> Speed;

		[DataMember(Name = "res")]
		public List<string> Resistance;

		[DataMember(Name = "hr")]
		public List<string> HeartRate;

		[DataMember(Name = "pwr")]
		public List<string> Power;
	}
}
