/*
 * Serializable heart-rate and power zone values for the user.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Activity
{
	[Serializable]
	public class ZonesData
	{
		/// <summary>
		/// Values copied in the order of the user's zones.
		/// </summary>
		[DataMember(Name = "hr")]
		public List<int> HrZones;

		[DataMember(Name = "pwr")]
		public List<int> PwrZones;
	}
}
