/*
 * Describes the equipment behind an activity: the trainer type, the connected sensors, the sources
 * of power, cadence, heart rate, resistance and speed data, and two flags. DataMember attributes
 * give each field a snake_case key. ApiOperationImportActivity serializes the Statistic object
 * with fastJSON and sends it in the statisticdata parameter, and leaves that parameter out when
 * Statistic is null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Activity
{
    [Serializable]
    public class ActivityStatisticData
    {
        /// <summary>
        /// Bolt:
        /// 0 - Simple
        /// 1 - Smart
        /// 2 - ATS
        /// 3 - Erg
        /// </summary>
        [DataMember(Name = "trainer_type")] public int? TrainerType;
        /// <summary>
        /// Each entry describes one device through its identity, manufacturer, model, serial and
        /// firmware, hardware and software revision strings, and whether it is a trainer.
        /// </summary>
        [DataMember(Name = "sensors")] public List<ActivityStatisticSensorData> Sensors;
        [DataMember(Name = "power_source")] public string[] PowerSource;
        [DataMember(Name = "cadence_source")] public string[] CadenceSource;
        [DataMember(Name = "heartrate_source")] public string[] HeartRateSource;
        /// <summary>
        /// Unlike the other sources, resistance is a single string rather than an array.
        /// </summary>
        [DataMember(Name = "resistance_source")] public string ResistanceSource;
        [DataMember(Name = "speed_source")] public string[] SpeedSource;
        /// <summary>
        /// Both flags are plain bools, so an unset value is sent as false.
        /// </summary>
        [DataMember(Name = "speed_to_power")] public bool IsSpeedToPower;
        [DataMember(Name = "ar")] public bool IsAR;
    }

    [Serializable]
    public class ActivityStatisticSensorData
    {
        [DataMember(Name = "id")] public string Id;
        [DataMember(Name = "name")] public string DeviceName;
        [DataMember(Name = "attributes")] public int[] Attributes;
        [DataMember(Name = "protocol")] public string Protocol;
        [DataMember(Name = "is_trainer")] public bool IsTrainer;
        /// <summary>
        /// Battery is a non-nullable int, so an unset reading is sent as 0.
        /// </summary>
        [DataMember(Name = "battery")] public int Battery;
        [DataMember(Name = "manufacturer")] public string Manufacturer;
        [DataMember(Name = "model")] public string Model;
        [DataMember(Name = "serial")] public string Serial;
        [DataMember(Name = "fw_revision")] public string FwRevision;
        [DataMember(Name = "hw_revision")] public string HwRevision;
        [DataMember(Name = "sw_revision")] public string SwRevision;
        [DataMember(Name = "location")] public string Location;
    }
}
