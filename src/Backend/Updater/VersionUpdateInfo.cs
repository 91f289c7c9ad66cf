using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Updater 
{
    /// <summary>
    /// Cached latest and minimum version data for this platform, with the install link and release
    /// notes.
    /// </summary>
    public class VersionUpdateInfo
    {
        public string                LatestVersion { get; set; }

        public string                MinimalVersion { get; set; }

        public string                Url { get; set; }

        public List<string>          Description { get; set; }

        /// <summary>
        /// Indicates that this version is available in Neon SDK supplied by Sydenor CDN (not in official store) and if device is connected in network,
        /// then download and installation can be triggered
        /// </summary>
        public bool                  CdnInstallation { get; set; }

        public DateTime              TimeStamp { get; set; }
    } 
}
