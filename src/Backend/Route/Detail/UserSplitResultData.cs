/*
 * Holds one user's position and time at a split together with display details, plus an extension
 * that copies those display details from a rider.
 */
using System;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Route.Detail
{
    public class UserSplitResultData
    {
        public int UserId;
        public int Position;
        public TimeSpan Time;
        public string UserAvatarUrl;
        public UserGender Gender;
        public string NameShort;
        public string NameLong;
        public string TeamName;
        public string CountryCode;
    }

    public static class UserSplitResultDataExtension
    {
        public static UserSplitResultData UpdateRiderInfo(this UserSplitResultData thiz, IRider riderInfo)
        {
            // The result is left unchanged when no rider is given or the rider's UserId differs;
            // the same instance is returned either way, so calls can chain.
            if (riderInfo == null || thiz.UserId != riderInfo.UserId)
            {
                return thiz;
            }

            thiz.UserAvatarUrl = riderInfo.AvatarUrl;
            thiz.Gender = riderInfo.Gender;
            thiz.NameShort = riderInfo.NameShort;
            thiz.NameLong = riderInfo.NameLong;
            thiz.TeamName = riderInfo.Team;
            thiz.CountryCode = riderInfo.CountryCode;
            return thiz;
        }
    }
}
