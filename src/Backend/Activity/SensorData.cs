/*
 * Wire description of one sensor, filled by FillSensorData from a device's info and hardware data.
 */
using System.Runtime.Serialization;
using fastJSON;
using Newtonsoft.Json;

namespace Sydenor.Backend.Activity
{
    public class SensorData
    {
        [DataMember(Name="id")]
        public string Id;

        [DataMember(Name="name")]
        public string DeviceName;

        [DataMember(Name="attrs")]
        public int[] Attributes;

        [DataMember(Name="protocol")]
        public string Protocol;

        /// <summary>
        /// True when the device supports controllable cycling.
        /// </summary>
        [DataMember(Name="trainer")]
        public bool IsTrainer;

        /// <summary>
        /// -1 when the device reported no battery level.
        /// </summary>
        [DataMember(Name="battery")]
        public int Battery;

        [DataMember(Name="manufacturer")]
        public string Manufacturer;

        [DataMember(Name="model")]
        public string Model;

        [DataMember(Name="serial")]
        public string Serial;

        [DataMember(Name="hwRev")]
        public string HwRevision;

        [DataMember(Name="swRev")]
        public string SwRevision;

        [DataMember(Name="location")]
        public string Location;
    }
}
