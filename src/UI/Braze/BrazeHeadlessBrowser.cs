/*
 * Exposes the base class's hosted browser instance, typed as BrazeJsSdkAdapter, as BrazeAdapter.
 */
using Sydenor.UI.WebBrowser;

namespace Sydenor.UI.Braze
{
	public class BrazeHeadlessBrowser : HeadlessBrowser<BrazeJsSdkAdapter>
	{
		public BrazeJsSdkAdapter BrazeAdapter => this.browser;
	}
}
