/*
 * macOS platform layer that only replaces the device id, using "OSX_" plus Unity's
 * deviceUniqueIdentifier.
 */
using Caliburn.Micro;
using JetBrains.Annotations;
using PeldaRia.Configurations;

namespace Sydenor.Backend.Platform
{
    public class MacPlatformMethods : PlatformMethods
    {
        public MacPlatformMethods([CanBeNull] IBuildConfig buildconfig = null) : base(buildconfig)
        {
        }

        protected override string GetDeviceId() =>
            "OSX_" + UnityEngine.SystemInfo.deviceUniqueIdentifier;
    }
}
