/*
 * Fixed build flags plus the editor check and the data directory; the directory is the temporary
 * cache on tvOS and the persistent data path elsewhere, based on the real Application.platform
 * with no mocking.
 */
using UnityEngine;

namespace PeldaRia.Configurations
{
    public static class SystemConfig
    {
        public static bool IsLorvavoAppMacro => false;
        public static bool IsMpttAppMacro => false;
        public static bool IsMonitoringAppMacro => false;

        public static bool IsEditor => Application.isEditor;
        public static bool IsDev => false;
        public static bool IsDevBuildMacro => false;
        public static bool IsDebugBuildMacro => false;

        public static string ApplicationDataPath => Application.platform != RuntimePlatform.tvOS
            ? Application.persistentDataPath
            : Application.temporaryCachePath;
    }
}
