/*
 * tvOS platform layer that only replaces the device id, using "TVOS_" plus Unity's
 * deviceUniqueIdentifier.
 */
using Caliburn.Micro;
using JetBrains.Annotations;
using PeldaRia.Configurations;
using UnityEngine;

namespace Sydenor.Backend.Platform
{
    public class TVOSPlatformMethods : PlatformMethods
    {
        public TVOSPlatformMethods([CanBeNull] IBuildConfig buildconfig = null) : base(buildconfig)
        {
        }

        protected override string GetDeviceId() =>
            "TVOS_" + UnityEngine.SystemInfo.deviceUniqueIdentifier;
    }
}
