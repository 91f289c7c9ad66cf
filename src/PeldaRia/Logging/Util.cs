/*
 * Computes one combined hash for an array of objects. It recurses into nested arrays and hashes
 * stack traces by their frame text, so stack traces with the same frames hash the same.
 */
using System.Linq;
using System.Diagnostics;
using AiUnity.Common.Extensions;

namespace PeldaRia.Logging
{
    public static class Util
    {
        public static int? CountHash(this object[] objects)
        {
            // Null entries are removed before hashing, so they do not affect the result.
            objects = objects?.Where(o => o != null).ToArray();
            if (objects.IsNullOrEmpty())
            {
                return null;
            }

            var totalHash = 0;
            foreach (var item in objects)
            {
                var objHash = CountObjectHash(item);
                if (objHash == null)
                {
                    continue;
                }

                // Order matters: each step is (total × 377) XOR item. For item hashes 5 then 7
                // this gives 5, then 1885 XOR 7 = 1882; overflow wraps because of unchecked.
                totalHash = unchecked(totalHash * 377 ^ objHash.Value);
            }

            // A combined value of 0 is reported as null, the same as having no input.
            return totalHash == 0 ? (int?) null : totalHash;
        }


        private static int? CountObjectHash(object o)
        {
            switch (o)
            {
                case StackTrace st:
                    return CountStackTraceHash(st);
                case object[] oArr:
                    return CountHash(oArr);
                default:
                    return o.GetHashCode();
            }
        }

        private static int? CountStackTraceHash(StackTrace stackTrace)
        {
            var frames = stackTrace?.GetFrames();
            if (frames == null)
            {
                return null;
            }

            // Array covariance makes this string[] match the object[] case, so the frame strings
            // are combined by CountHash.
            var framesString = frames.Select(frame => frame.ToString()).ToArray();
            return CountObjectHash(framesString);
        }
    }
}
