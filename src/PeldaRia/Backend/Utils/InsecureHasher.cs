using System;
using System.Security.Cryptography;
using System.Text;

namespace PeldaRia.Backend.Utils
{
    /// <summary>
    /// Short content hashes for telling data apart (e.g. whether a route changed), not for
    /// security: MD5, unsalted.
    /// </summary>
    public static class InsecureHasher
    {
        /// <summary>
        /// 32 lowercase hex characters of the MD5 of the UTF-8 text; null for null text.
        /// </summary>
        public static string HashUtf8(string input)
        {
            if (input == null)
            {
                return null;
            }

            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        }
    }
}
