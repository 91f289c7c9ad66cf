/*
 * Supplies the live segments of a route, either from the gateway or, when
 * AppConfig.LiveSegmentsFake is set, from canned data. Live replies are fetched by
 * GetStravaLiveSegmentsApiOperation and converted segment by segment with LiveSegmentConvertor.
 * They are then filtered so that only segments with both a start and an end location remain. Fake
 * data for one route goes through the same conversion, while other routes get hand-built or empty
 * results. Any exception on the live path is logged and reported as an Error connection type
 * rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using fastJSON;
using Newtonsoft.Json;
using Sydenor.Backend.Common.Model;
using Sydenor.Backend.LiveSegment.Api;
using Sydenor.Backend.LiveSegment.Api.Model;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;
using UnityEngine;

namespace Sydenor.Backend.LiveSegment
{
    public class LiveSegmentManager : ILiveSegmentManager
    {
        /// <summary>
        /// Manager through which every gateway request of this class is queued and sent.
        /// </summary>
        private readonly HttpRequestManager httpRequestManager;

        public LiveSegmentManager(HttpRequestManager httpRequestManager)
        {
            // A null argument falls back to the instance registered in the Caliburn.Micro IoC
            // container.
            this.httpRequestManager = httpRequestManager ?? IoC.Get<HttpRequestManager>();
        }

        public async Task<RouteLiveSegments> GetLiveSegmentsAsync(
            int routeId,
            CancellationToken ct = default(CancellationToken))
        {
            // The fake switch is checked before any request, so no network call is made in that
            // mode.
            if (AppConfig.LiveSegmentsFake)
                return GetLiveSegmentMock(routeId);

            // Network, parsing and conversion failures, including cancellation through ct, all end
            // in the catch block, so on the live path callers receive a result object instead of
            // an exception.
            try
            {
                // Sent on the ServiceRequests queue; a 400 reply comes back as null data rather
                // than as an exception.
                var data = await new GetStravaLiveSegmentsApiOperation(routeId, ct).SendAsync(httpRequestManager, QueueId.ServiceRequests);
                return ConvertRouteLiveSegments(data, routeId);
            }
            catch (Exception e)
            {
                log.Error(e, "Processing live segment [routeId: {0}] error: {1}", routeId, e.Message);
                // Error tells callers that the fetch failed, as opposed to an empty but successful
                // reply.
                return new RouteLiveSegments {ConnectionType = LiveSegmentConnectionType.Error, RouteId = routeId};
            }
        }

        private static RouteLiveSegments ConvertRouteLiveSegments(LiveSegmentsInfoData info, int routeId)
        {
            // With null info, the result keeps the enum's default ConnectionType and an empty
            // segment list.
            var result = new RouteLiveSegments {RouteId = routeId};
            if (info == null)
                return result;

            result.ConnectionType = info.IsPremiumUser ? LiveSegmentConnectionType.Premium : LiveSegmentConnectionType.NonPremium;

            // Conversion happens first so that validation sees the model's GpsLocation values. A
            // segment whose coordinates had fewer than two numbers is dropped here with a warning,
            // instead of failing the whole route.
            result.Segments = info.Segments.Select(LiveSegmentConvertor.Convert).Where(iu => ValidateSegment(iu, routeId))
                .ToList();
            
            return result;
        }
        
        /// <summary>
        /// Returns false and logs a warning with the route id for a null segment or for one lacking
        /// a start or end location; otherwise returns true.
        /// </summary>
        private static bool ValidateSegment(LiveSegmentItem liveSegmentItem, int routeId)
        {
            if (liveSegmentItem == null)
            {
                log.Warn("Processing live segment [routeId: {0}] error: Contains null segment", routeId);
                return false;
            }
            
            if (liveSegmentItem.Start == null || liveSegmentItem.End == null)
            {
                log.Warn("Processing live segment [routeId: {0}] error: Contains segment with null point of start or end", routeId);
                return false;
            }

            return true;
        }

        private RouteLiveSegments GetLiveSegmentMock(int routeId)
        {
            // Route 35375 parses a bundled Unity text asset with fastJSON and converts it like a
            // live reply. Route 78756 gets two hand-built premium segments, and any other route
            // gets a premium result with no segments.
            RouteLiveSegments result;
            switch (routeId)
            {
                case 35375:
                    var fakeResult = JSON.ToObject<LiveSegmentsInfoData>(
                        Resources.Load<TextAsset>("Other/segment_22402174").text);

                    return ConvertRouteLiveSegments(fakeResult, routeId);
                    
                        
                case 78756:
                    result = new RouteLiveSegments {RouteId = routeId, ConnectionType = LiveSegmentConnectionType.Premium};
                    // Each hand-built segment is 300 m long, with three efforts already ordered by
                    // time and three points ordered by distance, matching the order the convertor
                    // gives live data.
                    result.Segments.Add(new LiveSegmentItem
                    {
                        SegmentId = 1,
                        Length = 300,
                        Name = "Lavenderská fakt extra dlouhá první rovinka",
                        Ascent = 1,
                        AverageGrade = 0.1,
                        Start = LiveSegmentConvertor.ConvertGpsLocation(new double[] {43.85787125336746, 6.001034933791549}),
                        End = LiveSegmentConvertor.ConvertGpsLocation(new double[] {43.86003138986859, 6.003412142952471}),
                        Efforts = new List<LiveSegmentEffort>
                        {
                            new LiveSegmentEffort
                            {
                                // Assigned DateTime values convert implicitly to the
                                // DateTimeOffset? property; with an unspecified kind, the local
                                // time-zone offset is applied.
                                Date = new DateTime(2020, 1, 1, 10, 20, 30),
                                Name = "Jára Cimrman",
                                Time = TimeSpan.FromSeconds(30),
                                Type = EffortType.Kom
                            },
                            new LiveSegmentEffort
                            {
                                Date = new DateTime(2019, 2, 1, 11, 50, 30),
                                Name = "Božena Cimrmanová",
                                Time = TimeSpan.FromSeconds(35),
                                Type = EffortType.Qom
                            },
                            new LiveSegmentEffort
                            {
                                Date = new DateTime(2021, 6, 15, 15, 30, 15),
                                Name = "Me",
                                Time = TimeSpan.FromSeconds(40),
                                Type = EffortType.Pr
                            }
                        },
                        Points = new List<LiveSegmentPoint>
                        {
                            new LiveSegmentPoint
                            {
                                // Points sample 0, 150 and 300 m; at 150 m the KOM, QOM and PR
                                // times are 15, 20 and 25 s, and at 300 m they equal the 30, 35
                                // and 40 s effort times.
                                DistanceMeter = 0,
                                KomTime = TimeSpan.Zero,
                                PrTime = TimeSpan.Zero,
                                QomTime = TimeSpan.Zero
                            },
                            new LiveSegmentPoint
                            {
                                DistanceMeter = 150,
                                KomTime = TimeSpan.FromSeconds(15),
                                QomTime = TimeSpan.FromSeconds(20),      
                                PrTime = TimeSpan.FromSeconds(25)
                            },
                            new LiveSegmentPoint
                            {
                                DistanceMeter = 300,
                                KomTime = TimeSpan.FromSeconds(30),
                                QomTime = TimeSpan.FromSeconds(35),      
                                PrTime = TimeSpan.FromSeconds(40)
                            }
                        }
                    });
                    // The second segment repeats the first segment's efforts and points but has
                    // its own coordinates, ascent and grade.
                    result.Segments.Add(new LiveSegmentItem
                    {
                        SegmentId = 2,
                        Name = "Lavenderská druhá rovinka",
                        Ascent = 2,
                        Length = 300,
                        AverageGrade = 0.2,
                        Start = LiveSegmentConvertor.ConvertGpsLocation(new double[] {43.860649376062746, 6.004086262895325}),
                        End = LiveSegmentConvertor.ConvertGpsLocation(new double[] {43.86277036781546, 6.006457314163572}),
                        Efforts = new List<LiveSegmentEffort>
                        {
                            new LiveSegmentEffort
                            {
                                Date = new DateTime(2020, 1, 1, 10, 20, 30),
                                Name = "Jára Cimrman",
                                Time = TimeSpan.FromSeconds(30),
                                Type = EffortType.Kom
                            },
                            new LiveSegmentEffort
                            {
                                Date = new DateTime(2019, 2, 1, 11, 50, 30),
                                Name = "Božena Cimrmanová",
                                Time = TimeSpan.FromSeconds(35),
                                Type = EffortType.Qom
                            },
                            new LiveSegmentEffort
                            {
                                Date = new DateTime(2021, 6, 15, 15, 30, 15),
                                Name = "Me",
                                Time = TimeSpan.FromSeconds(40),
                                Type = EffortType.Pr
                            }
                        },
                        Points = new List<LiveSegmentPoint>
                        {
                            new LiveSegmentPoint
                            {
                                DistanceMeter = 0,
                                KomTime = TimeSpan.Zero,
                                PrTime = TimeSpan.Zero,
                                QomTime = TimeSpan.Zero
                            },
                            new LiveSegmentPoint
                            {
                                DistanceMeter = 150,
                                KomTime = TimeSpan.FromSeconds(15),
                                QomTime = TimeSpan.FromSeconds(20),      
                                PrTime = TimeSpan.FromSeconds(25)
                            },
                            new LiveSegmentPoint
                            {
                                DistanceMeter = 300,
                                KomTime = TimeSpan.FromSeconds(30),
                                QomTime = TimeSpan.FromSeconds(35),      
                                PrTime = TimeSpan.FromSeconds(40)
                            }
                        }
                    });
                    return result;
                default:
                    // Premium with an empty Segments list, so callers see a successful but empty
                    // result.
                    result = new RouteLiveSegments {RouteId = routeId, ConnectionType = LiveSegmentConnectionType.Premium};
                    return result;
            }
        }
        /// <summary>
        /// Shared static logger used by the validation and error paths.
        /// </summary>
        private static readonly AiUnity.NLog.Core.NLogger log = SydenorLogger.GetLogger();
    }
}
