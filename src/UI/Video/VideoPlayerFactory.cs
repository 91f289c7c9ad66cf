/*
 * Chooses and creates the video player for a GameObject. ResolvePlayerPreference maps a player
 * preference to a player type: with the SydenorVideoPlayerV2 flag off, or for a Compatibility or
 * unknown preference, the type depends on the build platform, otherwise it is the Sydenor player.
 * CreatePlayer adds the chosen player as components on the given object. On Android,
 * ResolveAndroidPlayerType picks AvPro only for devices whose OS string, model and version pass
 * its checks.
 */
using System;
using AiUnity.Common.Extensions;
using AiUnity.NLog.Core;
using JetBrains.Annotations;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using PeldaRia.Video;
using PeldaRia.Video.SydenorVideoPlayer;
using Sydenor.Backend.Feature;
using Sydenor.Backend.Platform;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Updater;
using Sydenor.Backend.Utils;
using UnityEngine;

namespace Sydenor.UI.Video
{
    [UsedImplicitly]
    public class VideoPlayerFactory : IVideoPlayerFactory
    {
        /// <summary>
        /// Whitespace followed by one to three dot-separated digit groups, such as " 12" or "
        /// 12.1.0".
        /// </summary>
        public const string OsVersionRegexPattern = "\\s(\\d+\\.)?(\\d+\\.)?(\\d+)";

        private const string OsVersionName = "android";
        private const string AvProSupportedModel = "samsung";
        /// <summary>
        /// An OS version that VersionComparer orders below this keeps the Unity player.
        /// </summary>
        private const string AvProMinimalSupportedOsVersion = "11";

        private static readonly NLogger log = SydenorLogger.GetLogger();

        private readonly IFeatureManager featureManager;
        private readonly IBuildConfig buildConfig;

        public VideoPlayerFactory(IBuildConfig buildConfig, IFeatureManager featureManager)
        {
            // Both dependencies are required; a null argument throws here.
            this.buildConfig = buildConfig ?? throw new ArgumentNullException(nameof(buildConfig));
            this.featureManager = featureManager ?? throw new ArgumentNullException(nameof(featureManager));
        }

        public VideoPlayerType ResolvePlayerPreference(VideoPlayerPreference playerPref)
        {
            // With the flag off, the preference is ignored.
            if (!featureManager.HasFlag(FeatureFlag.SydenorVideoPlayerV2))
            {
                return GetCompatibilityPrefPlayerTypeForPlatform();
            }
            
            switch (playerPref)
            {
                // None counts as HighQuality, so a rider who never chose gets the Sydenor player
                // when the flag is on.
                case VideoPlayerPreference.None: case VideoPlayerPreference.HighQuality:
                    return VideoPlayerType.SydenorVideoPlayer;
                case VideoPlayerPreference.Compatibility:
                    return GetCompatibilityPrefPlayerTypeForPlatform();
                default:
                    return GetCompatibilityPrefPlayerTypeForPlatform();
            }
        }

        public IVideoPlayer CreatePlayer(VideoPlayerPreference playerPref, GameObject gameObject)
        {
            if (gameObject == null)
            {
                throw new ArgumentNullException(nameof(gameObject));
            }
            
            // Each call adds new components to the object; nothing here removes a player added
            // earlier.
            var resolvedPref = ResolvePlayerPreference(playerPref);

            switch(resolvedPref)
            {
                case VideoPlayerType.UnityVideoPlayer:
                    return CreateCompatibilityVideoPlayer<UnityVideoPlayer>(gameObject);
                case VideoPlayerType.AvProVideoPlayer:
                    return CreateCompatibilityVideoPlayer<AVProVideoPlayer>(gameObject);
                case VideoPlayerType.SydenorVideoPlayer:
                    return CreateSydenorVideoPlayer(gameObject);
                default:
                    // ResolvePlayerPreference returns none but the three types above.
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        public static VideoPlayerType ResolveAndroidPlayerType(string osVersion, string model)
        {
            // Case-insensitive substring checks; an OS string without OsVersionName, a model
            // without AvProSupportedModel, no version match, or a too-low version each return the
            // Unity player.
            if (!osVersion.ToLower().Contains(OsVersionName))
            {
                return VideoPlayerType.UnityVideoPlayer;
            }

            if (!model.ToLower().Contains(AvProSupportedModel))
            {
                return VideoPlayerType.UnityVideoPlayer;
            }
            
            // The version text is extracted with OsVersionRegexPattern; if nothing is found, the
            // Unity player is used.
            var osVersionFormatted = osVersion.FirstMatch(OsVersionRegexPattern);

            if (osVersionFormatted.IsNullOrEmpty())
            {
                return VideoPlayerType.UnityVideoPlayer;
            }

            if (VersionComparer.Compare(osVersionFormatted, AvProMinimalSupportedOsVersion) < 0)
            {
                return VideoPlayerType.UnityVideoPlayer;
            }

            return VideoPlayerType.AvProVideoPlayer;
        }

        private static IVideoPlayer CreateSydenorVideoPlayer(GameObject gameObject)
        {
            // Every Sydenor player created here uses AppleFrameProvider as its frame source.
            return CreateSydenorVideoPlayer<PeldaRia.Video.SydenorVideoPlayer.AppleFrameProvider>(gameObject);
        }
        
        private static IVideoPlayer CreateSydenorVideoPlayer<TFrameProvider>(GameObject gameObject)
            where TFrameProvider : Component, IFrameProvider
        {
            log.Info("Using SydenorVideoPlayer with frameProvider:" + typeof(TFrameProvider).Name);

            // The player and provider go on the same object; the provider's debug flag comes from
            // AppConfig before the player is given it.
            var videoPlayer = gameObject.AddComponent<PeldaRia.Video.SydenorVideoPlayer.SydenorVideoPlayer>();
            var frameProvider = gameObject.AddComponent<TFrameProvider>();

            frameProvider.Debug = AppConfig.DebugVideoPlayer;
            
            videoPlayer.FrameProvider = frameProvider;

            return videoPlayer;
        }

        private IVideoPlayer CreateCompatibilityVideoPlayer<TVideoPlayer>(GameObject gameObject)
            where TVideoPlayer : Component, IVideoPlayer
        {
            
            log.Info("Using " + typeof(TVideoPlayer).Name);
            
            return gameObject.AddComponent<TVideoPlayer>();
        }

        private VideoPlayerType GetCompatibilityPrefPlayerTypeForPlatform()
        {
            switch (buildConfig.Platform)
            {
                case RuntimePlatform.Android:
                    // Android builds with IsLorvavoApp use AvPro without checking the device;
                    // other Android builds pass the current OS string and device model to
                    // ResolveAndroidPlayerType.
                    return buildConfig.IsLorvavoApp ? 
                        VideoPlayerType.AvProVideoPlayer : ResolveAndroidPlayerType(
                        PlatformMethods.OperatingSystem(),
                        PlatformMethods.DeviceModel());
                // Apple platforms, including the macOS editor, use AvPro; Windows and any other
                // platform get the Unity player.
                case RuntimePlatform.tvOS:
                    return VideoPlayerType.AvProVideoPlayer;
                case RuntimePlatform.IPhonePlayer:
                    return VideoPlayerType.AvProVideoPlayer;
                case RuntimePlatform.OSXEditor:
                    return VideoPlayerType.AvProVideoPlayer;
                case RuntimePlatform.OSXPlayer:
                    return VideoPlayerType.AvProVideoPlayer;
                case RuntimePlatform.WindowsPlayer:
                    return VideoPlayerType.UnityVideoPlayer;
                case RuntimePlatform.WindowsEditor:
                    return VideoPlayerType.UnityVideoPlayer;
                default:
                {
                    return VideoPlayerType.UnityVideoPlayer;
                }
            }
        }
    }
}
