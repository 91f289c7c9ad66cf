/*
 * Serializable snapshot of the rider's FTP, career FTP, weight and zones at activity time, filled
 * by FillActivityUserData.
 */
using System;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Activity
{
	[Serializable]
	public class ActivityUserData
	{
		[DataMember(Name = "id")]
		public int UserId;

		[DataMember(Name = "FTP")]
		public double Ftp;

		[DataMember(Name = "careerFtp")]
		public double CareerFtp;

		[DataMember(Name = "weightKg")]
		public double Weight;

		/// <summary>
		/// Holds only the zone values, not full zone objects.
		/// </summary>
		[DataMember(Name = "zones")]
		public ZonesData Zones;
	}
}
