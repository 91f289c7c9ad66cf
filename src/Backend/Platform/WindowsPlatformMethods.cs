/*
 * Windows platform layer that keeps the base device id format (identifier plus "_WINDOWS") and
 * overrides BringAppWindowToFront with an empty body, so the call does nothing on this platform.
 */
using System;
using System.Net.NetworkInformation;
using AiUnity.NLog.Core;
using JetBrains.Annotations;
using PeldaRia.Configurations;
using PeldaRia.Logging;

namespace Sydenor.Backend.Platform
{
    public class WindowsPlatformMethods : PlatformMethods
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        private IntPtr window = IntPtr.Zero;

        public WindowsPlatformMethods([CanBeNull] IBuildConfig buildconfig = null) : base(buildconfig)
        {
            
        }
        
        public override void BringAppWindowToFront()
        {

        }
    }
}
