using System;

namespace Sydenor.Backend.Utils
{
    public static class GuidExtension
    {
        /// <summary>
        /// A Guid whose first eight bytes are the number, so each number gives its own Guid.
        /// </summary>
        public static Guid FromLong(this int value)
        {
            var bytes = new byte[16];
            BitConverter.GetBytes((long)value).CopyTo(bytes, 0);
            return new Guid(bytes);
        }
    }
}
