/*
 * iOS platform layer whose only change is the device id, made as "IOS_" plus Unity's
 * deviceUniqueIdentifier instead of the base id-and-platform format.
 */
using Caliburn.Micro;
using JetBrains.Annotations;
using PeldaRia.Configurations;

namespace Sydenor.Backend.Platform
{
    [UsedImplicitly]
    public class IOSPlatformMethods : PlatformMethods
    {
        public IOSPlatformMethods([CanBeNull] IBuildConfig buildconfig = null) : base(buildconfig)
        {
        }

        protected override string GetDeviceId()
        {
            return "IOS_" + UnityEngine.SystemInfo.deviceUniqueIdentifier;
        }
    }
}
