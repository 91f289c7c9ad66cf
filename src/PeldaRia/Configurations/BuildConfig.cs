/*
 * Gives the whole process one build configuration, created on first use, that answers questions
 * about the build flavour, the platform, the build number and the data directory. The flags go
 * through IsMockable. Because IsDebug is fixed to false, mocking is off, so values come from the
 * private ...Macro properties, Application.platform and the buildnumber resource. With mocking on,
 * the flags would instead read ConfigParser keys named after each property, loaded from an ini
 * file under persistentDataPath. GetInstance and Destroy share one lock, so after Destroy the next
 * GetInstance builds a fresh instance and runs LoadConfig again.
 */
using System;
using System.IO;
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using UnityEngine;

namespace PeldaRia.Configurations
{
    public sealed class BuildConfig : IBuildConfig
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        private static readonly object mutex = new object();
        /// <summary>
        /// Computed once, during static initialisation of the type, from Unity's persistent data
        /// directory.
        /// </summary>
        private static readonly string iniFilePath = Path.Combine(Application.persistentDataPath, "sydenor_build_config.ini");

        private static BuildConfig instance;
        private readonly ConfigParser _configParser;
        /// <summary>
        /// Lazy defers the resource read until BuildNumber is first read, then caches it; the
        /// constructor itself reads nothing.
        /// </summary>
        private readonly Lazy<string> _buildNumber;

        private BuildConfig()
        {
            _configParser = new ConfigParser();
            _buildNumber = new Lazy<string>(ReadBuildNumber);
            LoadConfig();
        }
        
        public static BuildConfig GetInstance()
        {
            lock (mutex)
            {
                // The check and the assignment both happen under the lock, so concurrent first
                // callers get the same instance.
                return instance ?? (instance = new BuildConfig());
            }
        }

        public static void Destroy()
        {
            lock (mutex)
            {
                // Only the static reference is dropped; callers still holding the old instance
                // keep using it.
                instance = null;
            }
        }

        private void LoadConfig()
        {
            if (IsDebug)
            {
                _configParser.ParseString(null, "Debug");
                // Keys from the file replace any keys already stored; a missing file is skipped
                // without error.
                _configParser.ParseFile(iniFilePath);
            }
        }

        internal void LoadConfigForTests(string config)
        {
            // Mock is stored before the given text, so a "Mock = false" line in config replaces
            // it, since a later assignment to the same key wins.
            _configParser.ParseString("Mock = true", "Tests");
            _configParser.ParseString(config, "Tests");
        }

        #region BuildConfig variables
        /// <summary>
        /// Constant false, so LoadConfig parses nothing, IsMockable is false and every flag below
        /// takes its non-mock branch.
        /// </summary>
        public bool IsDebug => false;

        /// <summary>
        /// True only when the Mock value equals "true" ignoring case; a missing key reads as false.
        /// </summary>
        private bool IsMockable => IsDebug && _configParser.GetBoolValue("Mock");

        public bool IsEditor => UnityEngine.Application.isEditor;

        /// <summary>
        /// With no key argument, ConfigParser's CallerMemberName supplies "BuildNumber" as the key;
        /// a missing key falls back to the cached resource value.
        /// </summary>
        public string BuildNumber => IsMockable
            ? _configParser.GetValue() ?? _buildNumber.Value
            : _buildNumber.Value;

        public bool IsDeploymentBuild => IsMockable ? _configParser.GetBoolValue() : IsDeploymentBuildMacro;

        public bool IsMonitoringApp => IsMockable ? _configParser.GetBoolValue() : IsMonitoringAppMacro;

        public bool IsMpttApp => IsMockable ? _configParser.GetBoolValue() : IsMpttAppMacro;

        public bool IsLorvavoApp => IsMockable ? _configParser.GetBoolValue() : IsLorvavoAppMacro;

        public bool IsTvOs => Platform == RuntimePlatform.tvOS;

        public bool IsIOs => Platform == RuntimePlatform.IPhonePlayer;

        public bool IsAndroid => Platform == RuntimePlatform.Android;

        /// <summary>
        /// Has no non-mock branch: it is false unless mocking is on, key "IsPhoneBuild" is true,
        /// and the possibly mocked Platform is iOS or Android.
        /// </summary>
        public bool IsPhoneBuild => IsMockable && _configParser.GetBoolValue() && (IsIOs || IsAndroid);

        public bool IsWin => Platform == RuntimePlatform.WindowsEditor || Platform == RuntimePlatform.WindowsPlayer;
        
        public bool IsOsx => Platform == RuntimePlatform.OSXPlayer || Platform == RuntimePlatform.OSXEditor;

        public RuntimePlatform Platform
        {
            get
            {
                if (!IsMockable)
                {
                    return Application.platform;
                }

                // A missing Platform key means "WindowsEditor", and any unrecognised name such as
                // "Linux" falls through to WindowsEditor as well.
                var debugPlatform = _configParser.GetValue("Platform", "WindowsEditor");
                switch (debugPlatform)
                {
                    case "WindowsEditor":
                        return RuntimePlatform.WindowsEditor;
                    case "WindowsPlayer":
                        return RuntimePlatform.WindowsPlayer;
                    case "OSXEditor":
                        return RuntimePlatform.OSXEditor;
                    case "OSXPlayer":
                        return RuntimePlatform.OSXPlayer;
                    case "IPhonePlayer":
                        return RuntimePlatform.IPhonePlayer;
                    case "Android":
                        return RuntimePlatform.Android;
                    case "tvOS":
                        return RuntimePlatform.tvOS;
                    default:
                        return RuntimePlatform.WindowsEditor;
                }
            }
        }

        /// <summary>
        /// tvOS gets the temporary cache path; every other platform gets the persistent data path.
        /// </summary>
        public string ApplicationDataPath => !IsTvOs
            ? Application.persistentDataPath
            : Application.temporaryCachePath;

        #endregion

        /// <summary>
        /// read build number
        /// </summary>
        private string ReadBuildNumber()
        {
            // In the editor the resource is never read.
            if (IsEditor)
            {
                return "Editor Build";
            }
            try
            {
                // If the asset is missing, Load returns null and .text throws, which the catch
                // below turns into "Unknown"; because the exception is swallowed, Lazy caches
                // "Unknown" as the value.
                return Resources.Load<TextAsset>("buildnumber").text;
            }
            catch (System.Exception ex)
            {
                log.Error($"The read of build number from resources has failed! Error: {ex}");
                return "Unknown";
            }
        }

        private bool IsDeploymentBuildMacro => true;

        private bool IsMonitoringAppMacro => false;

        private bool IsMpttAppMacro => false;

        private bool IsLorvavoAppMacro => false;
    }
}
