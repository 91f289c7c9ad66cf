/*
 * Android variant that keeps all Android permission behavior but appends " TG" to the version
 * string. For example, version 2.3 build 45 becomes "2.3.45 TG".
 */
using Sydenor.Backend.Settings;
using PeldaRia.Configurations;

namespace Sydenor.Backend.Platform
{
    public class LorvavoPlatformMethods : AndroidPlatformMethods
    {
        public LorvavoPlatformMethods(IBuildConfig buildconfig = null) : base(buildconfig) { }

        public override string GetApplicationVersionWithBuild()
        {
            return $"{AppConfig.Version}.{buildConfig.BuildNumber} TG";
        }
    }
}
