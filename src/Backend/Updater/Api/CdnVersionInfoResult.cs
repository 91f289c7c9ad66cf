/*
 * Data contract for the CDN version list, with one entry per platform key such as "ios" or
 * "windows". Each entry holds the latest and minimal version strings, an install URL, and release
 * notes mapped from a string key to a list of lines.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Updater.Api
{
	public class CdnVersionInfoResult
	{
		[DataMember(Name = "ios")] public CdnVersionInfo IOs { get; set; }
		[DataMember(Name = "windows")] public CdnVersionInfo Windows { get; set; }
		[DataMember(Name = "tvos")] public CdnVersionInfo TvOs { get; set; }
		[DataMember(Name = "android")] public CdnVersionInfo Android { get; set; }
		[DataMember(Name = "macos")] public CdnVersionInfo Osx { get; set; }
		[DataMember(Name = "lorvavo")] public CdnVersionInfo TG { get; set; }
	}

	public class CdnVersionInfo
	{
		[DataMember(Name = "latest_version")] public string LatestVersion { get; set; }
		[DataMember(Name = "minimal_version")] public string MinimalVersion { get; set; }
		[DataMember(Name = "install_url")] public string InstallUrl { get; set; }
		[DataMember(Name = "release_notes")] public Dictionary<string, List<string>> ReleaseNotes { get; set; }
	}
}
