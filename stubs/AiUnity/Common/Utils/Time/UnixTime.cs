// Stand-in for AiUnity's time utilities: Unix time of a DateTime.
using System;

namespace AiUnity.Common.Utils.Time
{
    public static class UnixTime
    {
        public static long Seconds(DateTime dateTime)
        {
            return ((DateTimeOffset)dateTime).ToUnixTimeSeconds();
        }
    }
}
