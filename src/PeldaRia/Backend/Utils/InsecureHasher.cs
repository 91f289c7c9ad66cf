using System.Text;
using Sydenor.Backend.Utils;

namespace PeldaRia.Backend.Utils
{
    /// <summary>
    /// Short content hashes for telling data apart (e.g. whether a route changed), not for
    /// security: MD5, unsalted.
    /// </summary>
    public static class InsecureHasher
    {
        /// <summary>
        /// 32 lowercase hex characters of the MD5 of the UTF-8 text.
        /// </summary>
        public static string HashUtf8(string input)
        {
            return SimpleHasher.Md5Simple(input, Encoding.UTF8);
        }
    }
}
