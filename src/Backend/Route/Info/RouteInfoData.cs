/*
 * Serializable summary of one route: name, distance and climb figures, rating, video and AR links,
 * and sport suitability. HasVideo and IsAr are derived from the video list and the AR file URL.
 * Lap length and lap climb are optional private overrides set through setters; when they are unset
 * or zero, the getters fall back to the whole-route Length and Upclimb.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Category;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Route.Info
{
    [Serializable]
    public class RouteInfoData : CategoryItemDataBase 
    {
        private double lapLength;
        private double lapUpclimb;
        
        public string Name;
        public string CountryCode;
        public string VideoScreen;
        public string Profile;
        public int Version;
        public int Rating;
        public int RatingCount;
        public double Length;
        public int Upclimb;
        public double MaxSlope;
        public double AvgSlope;
        public bool IsFavourite;
        public string ARFileUrl;
        public List<RouteVideoData> Videos;
        public bool SuitableForRunning;
        public bool SuitableForCycling;
        public bool IsMultiLap;
        public int LiveSegmentsCount;
        public int EstimatedTime;
        public int OnlineUsers;
        
        public bool HasVideo => Videos != null && Videos.Count > 0;

        public bool IsAr => !string.IsNullOrEmpty(ARFileUrl);

        public bool IsSuitableForSport(SportProfile profile)
        {
            if (profile == SportProfile.Cycling)
            {
                return SuitableForCycling;
            }
            if (profile == SportProfile.Running)
            {
                return SuitableForRunning;
            }
            // Sport profiles other than cycling and running always count as suitable.
            return true;
        }

        public double LapLength
        {
            get
            {
                // Zero means no lap value was set, so setting a lap length of 0 also reads back
                // Length. For example, Length 12000 with no SetLapLength call gives LapLength
                // 12000.
                if (lapLength == 0) return Length;
                else return lapLength;
            }
        }

        public double LapUpclimb
        {
            get
            {
                if (lapUpclimb == 0) return Upclimb;
                else return lapUpclimb;
            }
        }
        
        public void SetLapLength(double lapLength)
        {
            this.lapLength = lapLength;
        }
        
        public void SetLapUpclimb(double lapUpclimb)
        {
            this.lapUpclimb = lapUpclimb;
        }
    }
}
