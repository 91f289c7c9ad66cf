/*
 * Describes the running build to the rest of the code: whether it is a debug or editor build, its
 * build number, which app it is and which platform it runs on, the platform also given as Unity's
 * RuntimePlatform.
 */
using UnityEngine;

namespace PeldaRia.Configurations
{
    public interface IBuildConfig
    {
        bool IsDebug { get; }

        bool IsEditor { get; }

        string BuildNumber { get; }

        bool IsDeploymentBuild { get; }

        bool IsMonitoringApp { get; }

        bool IsLorvavoApp { get; }

        bool IsTvOs { get; }

        bool IsIOs { get; }

        bool IsAndroid { get; }

        bool IsWin { get; }

        bool IsOsx { get; }

        RuntimePlatform Platform { get; }
    }
}
