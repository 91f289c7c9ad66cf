/*
 * Assembles one ActivityDataNew record for a training session through chained setters, each of
 * which writes into a single shared instance and returns the builder. The full constructor fills
 * identity, timing, distance and user data, and the setters add sport, references, time series,
 * pauses, laps, sensors and career info. Enum values become strings and domain objects become wire
 * types through ActivityDataBuilderUtils. Several setters ignore empty or out-of-range input and
 * leave the field as it was. Build returns the same instance it has been filling, so any setter
 * called afterwards still changes that object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.Common.Extensions;
using Sydenor.Backend.Career;
using Sydenor.Backend.Device;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Event;
using Sydenor.Backend.Security;
using Sydenor.Backend.Training;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Utils;
using Sydenor.UI.Device;

namespace Sydenor.Backend.Activity
{
    public class ActivityDataBuilder
    {
        /// <summary>
        /// The one record that every setter mutates; it is never replaced after construction, so a
        /// builder only ever fills a single activity.
        /// </summary>
        private readonly ActivityDataNew activity;

        public ActivityDataBuilder()
        {
            activity = new ActivityDataNew();
        }

        /// <summary>
        /// Wraps an existing record and edits it in place instead of copying it, so the caller's
        /// object reflects every later setter call.
        /// </summary>
        public ActivityDataBuilder(ActivityDataNew prebuilt)
        {
            activity = prebuilt;
        }

        public ActivityDataBuilder(
            Guid sessionId,
            DateTime startUtc,
            UserData user,
            double careerFtp,
            double elapsedTime,
            double movingTime,
            double distance)
        {
            // Each run generates a new LocalId, so two builders for the same session give records
            // with equal SessionId but different LocalIds. HourOffset keeps only the whole-hour
            // part of the local offset at the start time: +5:30 gives 5.
            activity = new ActivityDataNew
            {
                LocalId = Guid.NewGuid(),
                SessionId = sessionId,
                StartTimeUtc = startUtc,
                HourOffset = TimeZoneInfo.Local.GetUtcOffset(startUtc).Hours,
                User = ActivityDataBuilderUtils.FillActivityUserData(user, careerFtp),
                ElapsedTimeInSeconds = elapsedTime,
                MovingTimeInSeconds = movingTime,
                TraveledDistanceInMetres = distance
            };
        }

        /// <summary>
        /// Returns the live instance, not a snapshot.
        /// </summary>
        public ActivityDataNew Build()
        {
            return activity;
        }

        public ActivityDataBuilder SetDistance(double distance)
        {
            activity.TraveledDistanceInMetres = distance;
            return this;
        }

        /// <summary>
        /// The bike type is written only for Cycling and then defaults to Road; for any other sport
        /// BikeType keeps its previous value, which is null unless set earlier.
        /// </summary>
        public ActivityDataBuilder SetSport(SportProfile sport, BikeType bike = BikeType.Road)
        {
            activity.SportType = sport.ConvertToString();
            if (sport == SportProfile.Cycling)
            {
                SetBikeType(bike);
            }

            return this;
        }

        public ActivityDataBuilder SetBikeType(BikeType bike)
        {
            activity.BikeType = bike.ConvertToString();
            return this;
        }

        public ActivityDataBuilder SetTitle(string title)
        {
            // A null or empty title is skipped, so an earlier title, or null, stays in place.
            if (!title.IsNullOrEmpty())
            {
                activity.Title = title;
            }

            return this;
        }

        public ActivityDataBuilder SetRouteId(int id)
        {
            activity.RouteId = id;
            return this;
        }

        public ActivityDataBuilder SetWorkoutId(int id)
        {
            activity.WorkoutId = id;
            return this;
        }

        public ActivityDataBuilder SetEventId(int id)
        {
            activity.EventId = id;
            return this;
        }

        public ActivityDataBuilder SetRaceTime(double time)
        {
            activity.RaceTime = time;
            return this;
        }

        public ActivityDataBuilder SetActivityPhase(ActivityPhase phase)
        {
            activity.ActivityPhase = phase.ConvertToString();
            return this;
        }

        public ActivityDataBuilder SetActivityType(ActivityTrainingTypeNew type)
        {
            activity.ActivityType = type.ConvertToString();
            return this;
        }

        public ActivityDataBuilder SetDrafting(bool drafting)
        {
            activity.Drafting = drafting;
            return this;
        }

        public ActivityDataBuilder SetElevationGain(double metres)
        {
            // A negative gain is ignored, which leaves the previous value (0 on a new record).
            if (metres >= 0)
            {
                activity.ElevationGainInMetres = metres;
            }

            return this;
        }

        public ActivityDataBuilder SetRealityLevelModified(bool value)
        {
            activity.RealityLevelModified = value;
            return this;
        }

        public ActivityDataBuilder SetRouteDistanceModified(bool value)
        {
            activity.RouteDistanceModified = value;
            return this;
        }

        public ActivityDataBuilder SetTimeSeries(Dictionary<SydenorAttribute, Training.Sample.ActivityValuesBuffer> dict)
        {
            // An empty dictionary leaves Timeseries as it was, null on a new record, instead of
            // storing an empty map.
            if (dict.Count == 0)
            {
                return this;
            }

            // Keys become the attribute's integer value as text, so an attribute whose value is 3
            // is stored under "3". Each buffer's samples are copied into a new list.
            activity.Timeseries = dict.ToDictionary(
                keySelector: pair => ((int)pair.Key).ToString(),
                elementSelector: pair => pair.Value.Samples.ToList());

            return this;
        }

        public ActivityDataBuilder SetPauses(List<Pause> pauses)
        {
            // An empty list leaves Pauses null on a new record rather than storing an empty list.
            if (pauses.Count == 0)
            {
                return this;
            }

            activity.Pauses = pauses.Select(pause => ActivityDataBuilderUtils.FillActivityPauseData(pause)).ToList();

            return this;
        }

        public ActivityDataBuilder SetLaps(List<Lap> laps)
        {
            if (laps.Count == 0)
            {
                return this;
            }

            // Lap times are rounded to three decimals by FillActivityLapData; an empty list is
            // skipped, as it is for pauses.
            activity.Laps = laps.Select(lap => ActivityDataBuilderUtils.FillActivityLapData(lap)).ToList();

            return this;
        }

        public ActivityDataBuilder SetSensors(BaseDeviceSet deviceSet)
        {
            // A null set, or one without source devices, leaves SensorsData untouched.
            if (deviceSet == null || !deviceSet.SourceDevices.Any())
            {
                return this;
            }

            var devices = deviceSet.SourceDevices.Select(ActivityDataBuilderUtils.FillSensorData).ToList();

            var sources = new SourcesData();
            // Source roles depend on the concrete set type: a bike set fills cadence, resistance,
            // heart rate and power, a run set fills cadence, speed and heart rate, and any other
            // type leaves every role list null.
            switch (deviceSet)
            {
                case BikeDeviceSet bikeDeviceSet:
                    // When a role has no source the null-conditional chain stores null for that
                    // role instead of an empty list.
                    sources.Cadence = bikeDeviceSet.CadenceSource
                        ?.SourceDevices
                        .Select(x => x.Address)
                        .ToList();
                    sources.Resistance = bikeDeviceSet.ResistanceController
                        ?.SourceDevices
                        .Select(x => x.Address)
                        .ToList();
                    sources.HeartRate = bikeDeviceSet.HeartRateSource
                        ?.SourceDevices
                        .Select(x => x.Address)
                        .ToList();
                    sources.Power = bikeDeviceSet.PowerSource
                        ?.SourceDevices
                        .Select(x => x.Address)
                        .ToList();
                    break;
                case RunDeviceSet runDeviceSet:
                    sources.Cadence = runDeviceSet.CadenceSource
                        ?.SourceDevices
                        .Select(x => x.Address)
                        .ToList();
                    sources.Speed = runDeviceSet.SpeedSource
                        ?.SourceDevices
                        .Select(x => x.Address)
                        .ToList();
                    sources.HeartRate = runDeviceSet.HeartRateSource
                        ?.SourceDevices
                        .Select(x => x.Address)
                        .ToList();
                    break;
            }

            // Sensors lists every source device of the set, while Sources groups addresses by the
            // role that supplies each measurement.
            activity.SensorsData = new ActivitySensorsData
            {
                Sensors = devices,
                Sources = sources
            };

            return this;
        }

        /// <summary>
        /// The checksum inputs come from the parameters, not from this record's StartTimeUtc or
        /// TraveledDistanceInMetres, so the caller chooses which start time and distance it is
        /// bound to.
        /// </summary>
        public ActivityDataBuilder SetCareerInfo(double sydenorPoints, double ftp, DateTime startTimeUtc, double distanceInMetres)
        {
            var timestamp = startTimeUtc.ToUnixTimestamp();
            // Points are rounded before they are stored and again before the checksum is computed,
            // so the checksum covers exactly the stored value.
            activity.CareerInfo = new ActivityCareerInfoData
            {
                SydenorPoints = CareerHelper.RoundSydenorPoints(sydenorPoints),
                CareerFtp = ftp,
                SydenorPointsChecksum = SydenorPointsSecurity.CalculateChecksum(
                    timestamp,
                    CareerHelper.RoundSydenorPoints(sydenorPoints),
                    distanceInMetres)
            };
            return this;
        }

        public ActivityDataBuilder SetEstimatedTime(int estimatedTime)
        {
            activity.EstimatedTimeInSeconds = estimatedTime;
            return this;
        }

        public ActivityDataBuilder SetRouteCompletionPercentage(double rcp)
        {
            // Values above 1 are capped, so 1.07 is stored as 1; values at or below 1, negative
            // ones included, pass unchanged.
            if (rcp > 1)
            {
                rcp = 1;
            }

            activity.RouteCompletionPercentage = rcp;
            return this;
        }
    }

    /// <summary>
    /// Converters from domain objects to the serializable activity types; each returns a new object
    /// and leaves its input unchanged.
    /// </summary>
    public static class ActivityDataBuilderUtils
    {
        /// <summary>
        /// Zone lists hold only the Value of each user zone, in the user's order.
        /// </summary>
        public static ActivityUserData FillActivityUserData(UserData user, double careerFtp)
        {
            return new ActivityUserData
            {
                UserId = user.Id,
                Ftp = user.Ftp,
                CareerFtp = careerFtp,
                Weight = user.Weight,
                Zones = new ZonesData
                {
                    HrZones = user.HrZones.Select(zone => zone.Value).ToList(),
                    PwrZones = user.PowerZones.Select(zone => zone.Value).ToList()
                }
            };
        }

        /// <summary>
        /// Copies the three timing values without rounding, unlike the lap converter.
        /// </summary>
        public static ActivityPauseDataNew FillActivityPauseData(Pause pause)
        {
            return new ActivityPauseDataNew
            {
                StartOffsetMovingTimeInSeconds = pause.StartOffsetMovingTime,
                StartOffsetElapsedTimeInSeconds = pause.StartOffsetElapsedTime,
                DurationInSeconds = pause.Duration
            };
        }

        public static ActivityLapDataNew FillActivityLapData(Lap lap)
        {
            // Lap durations are end minus start, rounded to three decimals: start 12.3456 and end
            // 72.1 give a moving time of 59.754. Distances are not rounded.
            return new ActivityLapDataNew
            {
                StartOffsetMovingTimeInSeconds = Math.Round(lap.StartOffsetMovingTime, 3),
                StartOffsetElapsedTimeInSeconds = Math.Round(lap.StartOffsetElapsedTime, 3),
                StartDistanceInMetres = lap.StartDistance,
                MovingTimeInSeconds = Math.Round(lap.EndOffsetMovingTime - lap.StartOffsetMovingTime, 3),
                ElapsedTimeInSeconds = Math.Round(lap.EndOffsetElapsedTime - lap.StartOffsetElapsedTime, 3),
                TraveledDistanceInMetres = lap.EndDistance - lap.StartDistance
            };
        }

        public static SensorData FillSensorData(BaseDevice device)
        {
            // Id holds the device address.
            var sensor = new SensorData { Id = device.DeviceInfo.Address, DeviceName = device.Name };

            sensor.Attributes = device.SupportedAttributes.Select(x => (int)x).ToArray();
            var protocol = device.DeviceInfo.Interface;
            sensor.Protocol = protocol.ToString();
            var supportedSourceTypes = device.DeviceInfo.SupportedSourceTypes;
            // HasFlag is true whenever the controllable-cycling flag is among the supported source
            // types, even when other flags are set as well.
            sensor.IsTrainer = supportedSourceTypes.HasFlag(DeviceSourceType.CyclingControllable);
            var battery = device.DeviceHwData.Battery;
            // A missing battery reading is stored as -1, since the wire field is a plain int.
            sensor.Battery = battery ?? -1;
            sensor.Manufacturer = device.DeviceInfo.Manufacturer;
            sensor.Model = device.DeviceHwData.Model;
            sensor.Serial = device.DeviceHwData.Serial;
            sensor.HwRevision = device.DeviceHwData.HwRevision;
            sensor.SwRevision = device.DeviceHwData.SwRevision;
            sensor.Location = device.DeviceHwData.Location;

            return sensor;
        }
    }
}
