// Stand-in for the Unity engine's SystemInfo: facts about the real machine; no graphics device.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class SystemInfo
    {
        private static string uniqueIdentifier;

        // Stable for a machine and user: a hash of the machine and user names.
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (uniqueIdentifier == null)
                {
                    byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                    uniqueIdentifier = Convert.ToHexString(hash).ToLowerInvariant();
                }
                return uniqueIdentifier;
            }
        }

        public static string deviceName => Environment.MachineName;

        public static string deviceModel => ReadFirstLine("/sys/devices/virtual/dmi/id/product_name", null) ?? "PC";

        public static string operatingSystem => RuntimeInformation.OSDescription;

        public static string processorType => ReadFirstLine("/proc/cpuinfo", "model name") ?? RuntimeInformation.ProcessArchitecture.ToString();

        public static int processorCount => Environment.ProcessorCount;

        public static string graphicsDeviceName => "Null Device";

        public static int graphicsMemorySize => 0;

        public static int graphicsShaderLevel => 50;

        // The first line of a system file (the value after "prefix:" when a prefix is given), or null.
        private static string ReadFirstLine(string path, string prefix)
        {
            try
            {
                if (!File.Exists(path))
                {
                    return null;
                }
                foreach (string line in File.ReadLines(path))
                {
                    if (prefix == null)
                    {
                        return line.Trim().Length > 0 ? line.Trim() : null;
                    }
                    if (line.StartsWith(prefix, StringComparison.Ordinal) && line.Contains(':'))
                    {
                        return line.Substring(line.IndexOf(':') + 1).Trim();
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            return null;
        }
    }
}
