/*
 * Abstract base for per-platform services: device identity, OS and model info, the version string
 * and optional permission and window hooks. The device id is computed lazily by a virtual
 * GetDeviceId, so subclasses can change its format. The base defaults do no permission checks,
 * report permission as granted and leave the window untouched.
 */
using System;
using AiUnity.NLog.Core;
using JetBrains.Annotations;
using Sydenor.Backend.Settings;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using UnityEngine;

namespace Sydenor.Backend.Platform
{
    public abstract class PlatformMethods
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        private readonly Lazy<string> deviceIdLazy;
        protected readonly IBuildConfig buildConfig;

        public PlatformMethods([CanBeNull] IBuildConfig buildconfig)
        {
            // A null build config is resolved from the Caliburn.Micro IoC container instead, so
            // that container must be set up before a platform object is built without one.
            this.buildConfig = buildconfig ?? Caliburn.Micro.IoC.Get<IBuildConfig>();
            // The virtual GetDeviceId runs on first access, not in the constructor, so subclass
            // constructors have finished first. Lazy<T> also caches an exception, so if
            // GetDeviceId throws once, every DeviceId call throws again.
            deviceIdLazy = new Lazy<string>(GetDeviceId);
        }

        public void Init()
        {
            // Logging the id forces the lazy evaluation, so an unsupported device id shows up here
            // at startup.
            log.Info($"Device id: {DeviceId()}");
        }

        public static string OperatingSystem()
        {
            return SystemInfo.operatingSystem;
        }

        public static string DeviceModel()
        {
            return SystemInfo.deviceModel;
        }

        public static string MachineName()
        {
            return System.Environment.MachineName;
        }

        public string DeviceId()
        {
            return deviceIdLazy.Value;
        }

        public virtual void BringAppWindowToFront()
        {
        }

        protected virtual string GetDeviceId()
        {
            var deviceId = SystemInfo.deviceUniqueIdentifier;
            // Unity reports "n/a" when it cannot provide an identifier. In that case an exception
            // is thrown rather than building an id around that text.
            if (deviceId == "n/a")
            {
                throw new InvalidOperationException("deviceUniqueIdentifier not supported");
            }

            var platform = GetPlatform();
            // Produces, for example, "abc123_WINDOWS". Platforms that override GetDeviceId use a
            // prefix form such as "AND_abc123" instead.
            return $"{deviceId}_{platform}";
        }

        /// <summary>
        /// Editor and player builds of the same desktop OS map to one name. Any platform not
        /// listed, for example a Linux player, throws InvalidOperationException.
        /// </summary>
        public static string GetPlatform() => Application.platform switch
        {
            RuntimePlatform.WindowsEditor or RuntimePlatform.WindowsPlayer => "WINDOWS",
            RuntimePlatform.OSXPlayer or
                RuntimePlatform.OSXEditor => "OSX",
            RuntimePlatform.Android => "ANDROID",
            RuntimePlatform.IPhonePlayer => "IOS",
            RuntimePlatform.tvOS => "TVOS",
            _ => throw new InvalidOperationException($"Unknown platform: {Application.platform}")
        };

        public virtual string GetApplicationVersionWithBuild()
        {
            // Joins the app version and build number with a dot. For example, version 2.3 and
            // build 45 give "2.3.45".
            return $"{AppConfig.Version}.{buildConfig.BuildNumber}";
        }

        public virtual bool ShouldCheckLocationPermission()
        {
            return false;
        }
        
        public virtual void AskLocationPermission()
        {
            
        }
        public virtual bool CheckLocationPermission()
        {
            return true;
        }
    }
}
