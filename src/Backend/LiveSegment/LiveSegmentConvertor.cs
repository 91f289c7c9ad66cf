/*
 * Maps the raw live-segment reply records onto the app's model types. Convert builds one
 * LiveSegmentItem and hands coordinates, efforts and point samples to private helpers. Efforts
 * come out sorted by time and points by distance. The string constants are the effort-type values
 * and column names that these helpers match against.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Common.Model;
using Sydenor.Backend.LiveSegment.Api.Model;
using Sydenor.Backend.LiveSegment.Model;

namespace Sydenor.Backend.LiveSegment
{
    public static class LiveSegmentConvertor
    {
        /// <summary>
        /// Effort types are compared after trimming and lower-casing, so " KOM " still maps to
        /// EffortType.Kom.
        /// </summary>
        public const string KomEffortTypeValue = "kom";
        public const string QomEffortTypeValue = "qom";
        public const string PrEffortTypeValue = "pr";

        /// <summary>
        /// Column names, unlike effort types, are matched exactly and case-sensitively.
        /// </summary>
        public const string DistanceMetersFieldName = "distanceMeters";
        public const string PrTimeSecondsFieldName = "prTimeSeconds";
        public const string KomTimeSecondsFieldName = "komTimeSeconds";
        public const string QomTimeSecondsFieldName = "qomTimeSeconds";

        public static LiveSegmentItem Convert(LiveSegmentItemData dataItem)
        {
            return new LiveSegmentItem
            {
                SegmentId = dataItem.SegmentId,
                Name = dataItem.Name,
                Length = dataItem.Distance,
                Ascent = dataItem.Ascent,
                AverageGrade = dataItem.AverageGrade,
                Start = ConvertGpsLocation(dataItem.StartGpsLocation),
                End = ConvertGpsLocation(dataItem.EndGpsLocation),
                Efforts = ConvertEfforts(dataItem.Efforts),
                Points = ConvertPoints(dataItem.Points)
            };
        }

        private static List<LiveSegmentPoint> ConvertPoints(LiveSegmentPointItemData points)
        {
            // Missing point data yields an empty list, never null.
            if (points == null) return new List<LiveSegmentPoint>();

            // Each row is decoded against the shared Fields array, and rows are then sorted by
            // distance, so the server's order does not matter.
            return points.Values.Select(pointsValue => ConvertPoint(pointsValue, points.Fields))
                .OrderBy(i => i.DistanceMeter).ToList();
        }

        private static LiveSegmentPoint ConvertPoint(double[] pointsValue, string[] itemPointsFields)
        {
            var point = new LiveSegmentPoint();

            // Field position selects the value: with Fields [distanceMeters, komTimeSeconds] and
            // row [150, 15], the point gets 150 m and a 15 s KOM time. Unlisted columns keep zero,
            // unknown names are skipped, and a row shorter than Fields throws.
            for (var index = 0; index < itemPointsFields.Length; index++)
            {
                var itemPointsField = itemPointsFields[index];

                switch (itemPointsField)
                {
                    case DistanceMetersFieldName:
                        point.DistanceMeter = pointsValue[index];
                        break;
                    case PrTimeSecondsFieldName:
                        point.PrTime = TimeSpan.FromSeconds(pointsValue[index]);
                        break;
                    case KomTimeSecondsFieldName:
                        point.KomTime = TimeSpan.FromSeconds(pointsValue[index]);
                        break;
                    case QomTimeSecondsFieldName:
                        point.QomTime = TimeSpan.FromSeconds(pointsValue[index]);
                        break;
                    default: continue;
                }
            }

            return point;
        }

        private static List<LiveSegmentEffort> ConvertEfforts(List<LiveSegmentEffortItemData> itemEfforts)
        {
            // A null list gives null; otherwise efforts are sorted fastest first.
            return itemEfforts?.Select(i => new LiveSegmentEffort
            {
                Time = TimeSpan.FromSeconds(i.TimeSeconds),
                Name = i.UserName,
                Date = i.Date,
                Type = ConvertEffortType(i.Type)
            }).OrderBy(e => e.Time).ToList();
        }

        private static EffortType ConvertEffortType(string typeValue)
        {
            // Null, empty or whitespace-only values become Unknown, as does any unrecognised word.
            var normalizedType = typeValue?.Trim().ToLower();
            if (string.IsNullOrEmpty(normalizedType))
                return EffortType.Unknown;

            switch (normalizedType)
            {
                case KomEffortTypeValue:
                    return EffortType.Kom;
                case QomEffortTypeValue:
                    return EffortType.Qom;
                case PrEffortTypeValue:
                    return EffortType.Pr;
                default:
                    return EffortType.Unknown;
            }
        }

        public static GpsLocation ConvertGpsLocation(double[] gpsLocation)
        {
            // Index 0 is latitude and index 1 longitude, and entries beyond two are ignored; a
            // null result here makes the manager reject the segment.
            if (gpsLocation == null || gpsLocation.Length < 2)
                return null;

            return new GpsLocation
            {
                Latitude = gpsLocation[0],
                Longitude = gpsLocation[1]
            };
        }
    }
}
