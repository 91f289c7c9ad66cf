/*
 * Builds a new ResultWrapper row from a split result by copying its rider and timing fields. It
 * then adds two values the result does not carry: the colour for the row's bar and whether this is
 * the followed rider.
 */
using Sydenor.Backend.Route.Detail;
using UnityEngine;

namespace Sydenor.UI.Spectator.SplitsResults
{
    public static class UserSplitResultDataWrapperExtension
    {
        /// <summary>
        /// A new row for the split results list; the result itself is left unchanged.
        /// </summary>
        public static ResultWrapper ConvertToWrapperClass(this UserSplitResultData thiz, Color userColor, bool isFollowed)
        {
            return new ResultWrapper
            {
                UserId = thiz.UserId,
                Position = thiz.Position,
                Time = thiz.Time,
                UserAvatarUrl = thiz.UserAvatarUrl,
                Gender = thiz.Gender,
                NameShort = thiz.NameShort,
                NameLong = thiz.NameLong,
                TeamName = thiz.TeamName,
                CountryCode = thiz.CountryCode,
                UserColor = userColor,
                IsFollowed = isFollowed
            };
        }
    }
}
