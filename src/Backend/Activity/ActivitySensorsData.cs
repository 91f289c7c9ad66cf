/*
 * Serializable pairing of every sensor used in an activity with the addresses grouped by
 * measurement role, built by SetSensors.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Activity
{
	[Serializable]
	public class ActivitySensorsData
	{
		[DataMember(Name = "sensorsList")]
		public List<SensorData> Sensors;

		[DataMember(Name = "sources")]
		public SourcesData Sources;
	}
}
