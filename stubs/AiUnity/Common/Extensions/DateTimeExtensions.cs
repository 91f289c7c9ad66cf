// Stand-in for AiUnity's DateTime extensions: Unix time in seconds.
using System;
using AiUnity.Common.Utils.Time;

namespace AiUnity.Common.Extensions
{
    public static class DateTimeExtensions
    {
        public static long ToUnixTimestamp(this DateTime dateTime)
        {
            return UnixTime.Seconds(dateTime);
        }
    }
}
