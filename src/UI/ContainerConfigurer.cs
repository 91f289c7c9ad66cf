/*
 * Sets up two libraries during container configuration: Mapbox gets its configuration JSON and the
 * embedded browser gets a profile folder under the app data directory.
 */
using Caliburn.Micro;
using Mapbox.Unity;
using Sydenor.Backend.Settings;
using System.IO;
using ZenFulcrum.EmbeddedBrowser;

namespace Sydenor.UI
{
	internal class ContainerConfigurer: ContainerConfigurerBase
	{
		public override void Configure(SimpleContainer container)
		{
			MapboxAccess.ConfigurationJSON = MapBoxConfiguration.Config;

			BrowserNative.ProfilePath = Path.Combine(AppConfig.DataDir, "BrowserStorage");
		}
	}
}
