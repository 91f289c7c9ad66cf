/*
 * Builds the ride-data payloads sent to the companion app from the current training or rider set.
 * Each public overload picks the payload type for one kind of training and passes a filler
 * callback into a shared builder chain. The chain runs in a fixed order: the common fields
 * (elapsed time, distance, sensors), then the route fields (map distance, GPS), then the
 * overload's own fields. Because the callbacks run in that order, a later step can overwrite a
 * field set by an earlier one. The sensor map given to the constructor decides which attributes
 * appear in the sensor dictionary and under which keys.
 */
using System.Collections.Generic;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Network.SignalR.AppState.Models.Training;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.FreeRide;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Network.SignalR.AppState
{
    public class AppTrainingDataFactory
    {
        /// <summary>
        /// Maps each rider attribute to the key it gets in the payload's sensor dictionary. The
        /// values become dictionary keys, so two attributes mapped to the same name would make
        /// SensorRiderData throw on Add.
        /// </summary>
        private readonly Dictionary<SydenorAttribute, string> sensorDataMapper;

        public AppTrainingDataFactory(Dictionary<SydenorAttribute, string> dataMapper)
        {
            sensorDataMapper = dataMapper;
        }

        /// <summary>
        /// Builds route ride data from a bare rider set. With a null main rider, Riders stays null,
        /// MapDistance and ElapsedTime are 0 and GpsPosition is null.
        /// </summary>
        public AppTrainingRouteData CreateRideData(IRouteRider mainRider, IEnumerable<IRouteRider> allRiders)
        {
            return CreateBaseRouteRideData<AppTrainingRouteData>(mainRider, data =>
            {
                data.Riders = mainRider != null ? GetAllRiderData(mainRider, allRiders) : null;

                // ElevationGain is filled only for the concrete RouteRider type. For any other
                // IRouteRider it keeps its default.
                if (mainRider is RouteRider route)
                {
                    data.ElevationGain = route.Climb;
                }

                // No route is known here, so the remaining climb cannot be computed and is left
                // null.
                data.ElevationToClimb = null;
            });
        }

        public AppTrainingRouteData CreateRideData(RouteTraining training)
        {
            return CreateBaseRouteRideData<AppTrainingRouteData>(training.MainRider, data =>
            {
                data.Riders = GetAllRiderData(training.MainRider, training.AllRiders);
                data.ElevationGain = training.MainRider.Climb;

                // The remaining climb is the route climb minus the climb so far, for example 800 -
                // 300 = 500. It is left null once the distance has changed, because the route
                // total may no longer apply.
                if (!training.DistanceChanged)
                {
                    data.ElevationToClimb = training.Route.Climb - training.MainRider.Climb;
                }
                else
                {
                    data.ElevationToClimb = null;
                }
            });
        }

        public AppTrainingWorkoutData CreateRideData(WorkoutTraining training)
        {
            return CreateBaseRouteRideData<AppTrainingWorkoutData>(training.MainRider, data =>
            {
                data.IntervalId = training.CurrentInterval.Id;
                // Example: a Duration of 3600 and a WorkoutTime of 1200 give a RemainingTime of
                // 2400, in the unit both values share.
                data.RemainingTime = training.Workout.Duration - training.WorkoutTime;
            });
        }

        public AppTrainingData CreateRideData(FreeRideTraining training)
        {
            // Free rides skip the route builder, so MapDistance and GpsPosition keep their
            // defaults.
            return CreateRideData<AppTrainingData>(training.MainRider, null);
        }

        /// <summary>
        /// Fills MapDistance and GpsPosition before the caller's modifier runs, so the modifier can
        /// rely on them or overwrite them.
        /// </summary>
        private T CreateBaseRouteRideData<T>(IRouteRider rider, System.Action<T> modifier) where T : AppTrainingData, new()
        {
            var rideData = CreateRideData<T>(rider, data =>
            {
                data.MapDistance = rider?.RouteDistance ?? 0;
                data.GpsPosition = GetRiderGpsPosition(rider);
            });
            modifier?.Invoke(rideData);
            return rideData;
        }

        private T CreateRideData<T>(IRider rider, System.Action<T> modifier) where T : AppTrainingData, new()
        {
            // A null rider gives zero time and distance. Sensors are read only from the concrete
            // Rider type; any other rider gets null.
            var data = new T
            {
                ElapsedTime = rider?.TrainingTime ?? 0,
                TravelledDistance = rider?.GetCurrentValue(SydenorAttribute.Distance) ?? 0,
                Sensors = rider is Rider realRider ? SensorRiderData(realRider) : null
            };
          
            modifier?.Invoke(data);
            return data;
        }

        private static GpsPositionData GetRiderGpsPosition(IRider rider)
        {
            if (rider == null)
            {
                return null;
            }

            return new GpsPositionData()
            {
                Latitude = rider.GetCurrentValue(SydenorAttribute.Latitude),
                Longitude = rider.GetCurrentValue(SydenorAttribute.Longitude)
            };
        }

        /// <summary>
        /// Lists every rider except the main one, matched by Id. A null list gives null and an
        /// empty list gives an empty list. With a null main rider, no rider is skipped.
        /// </summary>
        private static List<AppTrainingRiderData> GetAllRiderData(IRouteRider mainRider, IEnumerable<IRouteRider> allRouteRiders)
        {
            if (allRouteRiders == null)
            {
                return null;
            }

            var allRiders = new List<AppTrainingRiderData>();
            foreach (var routeRider in allRouteRiders)
            {
                if (mainRider != null && routeRider.Id == mainRider.Id)
                {
                    continue;
                }

                var riderData = new AppTrainingRiderData()
                {
                    GpsPosition = GetRiderGpsPosition(routeRider),
                    Name = routeRider.NameShort,
                    MapDistance = routeRider.RouteDistance
                };
                allRiders.Add(riderData);
            }

            return allRiders;
        }

        private Dictionary<string, double> SensorRiderData(Rider rider)
        {
            var sensorData = new Dictionary<string, double>();
            foreach (var keyValuePair in sensorDataMapper)
            {
                // Attributes the rider does not support are left out rather than sent as zero. The
                // dictionary therefore holds only keys for values that were actually read.
                if (!rider.SupportAttribute(keyValuePair.Key))
                {
                    continue;
                }

                sensorData.Add(keyValuePair.Value, rider.GetCurrentValue(keyValuePair.Key));
            }

            return sensorData;
        }
    }
}
