/*
 * Sets up the backend when the app starts. SystemConfig runs automatically once assemblies load:
 * it configures logging, the build config and the app config, and quits with exit code -1 if any
 * of these throws. Init is the guarded entry point. It repeats the logging and config setup and
 * moves desktop data out of an older product-name folder. It then initializes translations and
 * calls the inherited Initialize. The static log field is shared by every member and is first
 * assigned in SystemConfig or Init, so Configure and Quitting expect one of those to have run.
 */
using System;
using System.IO;
using PeldaRia;
using PeldaRia.Logging;
using Caliburn.Micro;
using PeldaRia.Configurations;
using PeldaRia.Utils;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Settings;
using Sydenor.Utils;
using UnityEngine;

namespace Sydenor.Backend
{
    public class AppBootstrapper : UnityBootstrapperBase
    {
	    /// <summary>
	    /// Stays null until SystemConfig or Init assigns it.
	    /// </summary>
	    private static AiUnity.NLog.Core.NLogger log;
        
        /// <summary>
        /// Set only after Initialize returns without throwing.
        /// </summary>
        private static bool initialized;
        
        /// <summary>
        /// Set on entry to Init, so any later call returns early while initialization is still
        /// running.
        /// </summary>
        private static bool initializing;

        /// <summary>
        /// Unity calls this by itself after assemblies load, with no explicit call site needed.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterAssembliesLoaded)]
        public static void SystemConfig()
        {
            try
            { 
                LoggerConfigurator.Configure();
                log = SydenorLogger.GetLogger(typeof(AppBootstrapper));
                BuildConfig.GetInstance();
                AppConfig.Load();
            }
            catch (Exception e)
            {
                // The failure may happen before log is assigned, for example inside
                // LoggerConfigurator.Configure, so Unity's Debug.LogException is the fallback.
                if (log != null)
                    log.Fatal(e, $"Backend init failed: {ExceptionUtils.StrictToString(e)}");
                else
                    Debug.LogException(e);
                

                ApplicationUtils.Quit(-1);
            }
        }

        public static void Init()
        {
            if (initialized || initializing)
                return;

            initializing = true;

            LoggerConfigurator.Configure();

            AppConfig.Load();

            log = SydenorLogger.GetLogger(typeof(AppBootstrapper));

            // Runs after AppConfig.Load and the log assignment, because the migration reads
            // AppConfig.DataDir and logs through log.
            var nameChangeResult = UpdateToSydenor();
            log.Info($"Name update result: {nameChangeResult}");

           
           Translation.I18nUtils.Init();

            try
            { 
                new AppBootstrapper().Initialize();
            }
            catch (Exception e)
            {
                log.Error(e, $"Initialize failed: {e.Message}");

                // Rethrowing keeps the original stack trace and skips the assignment below, so
                // initialized stays false.
                throw;
            }

            initialized = true;
        }

        private static NameChangeStatus UpdateToSydenor()
        { 
            var config = BuildConfig.GetInstance();

            // Only macOS and Windows builds migrate folders; every other platform reports None.
            if (config.IsOsx || config.IsWin)
                return UpdateToSydenorDesktop();

            return NameChangeStatus.None;
        }

        private static NameChangeStatus UpdateToSydenorDesktop()
        {
            string oldProductName;
            
            // Chooses the folder name the older build used for this build flavor: dev, then debug,
            // otherwise release.
            if (PeldaRia.Configurations.SystemConfig.IsDevBuildMacro)
                oldProductName = "Sydenor AR Dev";
            else if (PeldaRia.Configurations.SystemConfig.IsDebugBuildMacro)
                oldProductName = "Sydenor AR Debug";
            else
                // Release
                oldProductName = "Sydenor AR";

            // If the current data directory already exists, nothing is moved and nothing is
            // deleted.
            if (Directory.Exists(AppConfig.DataDir))
                return NameChangeStatus.AlreadyUpdated;

            var appDataPath = BuildConfig.GetInstance().ApplicationDataPath;
            var appDataPathPath = Path.GetFullPath(appDataPath).TrimEnd('\\', '/');

            appDataPathPath = appDataPathPath.ReplaceDirSeparator();

            var oldUniqueName = Path.Combine(Application.companyName, Application.productName).TrimEnd('\\', '/');

            // The old location is derived by substituting the company/product suffix, so without
            // that suffix it cannot be derived and the migration stops with Error.
            if (! appDataPathPath.EndsWith(oldUniqueName))
            {
                log.Error("Too old application directory: " + appDataPath);
                
                return NameChangeStatus.Error;
            }

            var ndp = Path.GetFullPath(AppConfig.DataDir).TrimEnd('\\', '/');
            ndp = ndp.ReplaceDirSeparator();

            // Despite its name, this joins the company name with the old product name chosen
            // above.
            var newUniqeName = Path.Combine(Application.companyName, oldProductName).TrimEnd('\\', '/');

            // Replace swaps every occurrence. Example: with company C, product P and old name
            // "Sydenor AR", "…/C/P/Data" becomes "…/C/Sydenor AR/Data".
            string oldDataDirNew = ndp.Replace(oldUniqueName, newUniqeName);

            // No old data folder means there is nothing to migrate.
            if (! Directory.Exists(oldDataDirNew))
            {
                log.Info("First install, directory not exist: " + oldDataDirNew);
                
                return NameChangeStatus.FirstInstall;
            }

            try
            { 
                // If the move fails, Error is returned before anything is deleted, so the old data
                // is left in place.
                Directory.Move(oldDataDirNew, ndp);
            }
            catch (Exception e)
            {
                log.Error(e, "Unable to move dir " + oldDataDirNew + ": " + e.Message);
                
                return NameChangeStatus.Error;
            }

            // The old application data root is derived with the same substitution and removed
            // recursively. A failure here is only logged, and the result is still JustUpdated
            // because the data has already moved.
            var oldDataDir = appDataPathPath.Replace(oldUniqueName, newUniqeName);

            try
            { 
                Directory.Delete(oldDataDir, true);
            }
            catch (Exception e)
            {
                log.Error(e, "Unable to remove dir " + oldDataDir + ": " + e.Message);
            }

            return NameChangeStatus.JustUpdated;
        }
        
        /// <summary>
        /// The value is written to the log by Init.
        /// </summary>
        private enum NameChangeStatus
        {
            None,

            FirstInstall,

            AlreadyUpdated,

            JustUpdated,

            Error
        }

        /// <summary>
        /// ContainerConfigurer.Configure resolves IEventAggregator, so the singleton is registered
        /// here before base.Configure.
        /// </summary>
        public override void Configure(SimpleContainer container)
        {
            var buildConfig = BuildConfig.GetInstance();

            // Depends on log having been assigned by SystemConfig or Init.
            log.Info("AppBootstrapper.Configure, version: " + AppConfig.Version);

            var loggingManager = new LoggingManager(buildConfig);

            container.Instance<ILoggingManager>(loggingManager);
            
            fastJSONConfigurer.Configure();

            AddConfigurer(new ContainerConfigurer(buildConfig));

            AddConfigurer(new UI.ContainerConfigurer());

            container.Singleton<IEventAggregator, EventAggregator>();

            base.Configure(container);
        }

        public override void Quitting(SimpleContainer container)
        {
            log.Info("AppBootstrapper.Quitting");
            
            base.Quitting(container);
        }
    }
}
