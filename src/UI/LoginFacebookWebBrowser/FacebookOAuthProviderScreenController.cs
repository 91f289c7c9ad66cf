/*
 * Passes the Facebook token from the web view to this controller's subscribers. The screen wires
 * the view's event to AccessTokenProvidedEventViewHandling, and SafeInvoke is handed the logger.
 */
using System;
using NLog;
using Sydenor.UI.Common.Screens;
using PeldaRia.Utils;

namespace Sydenor.UI.LoginFacebookWebBrowser
{
    public class FacebookOAuthProviderScreenController : BaseScreenController
    {
        private WeakEvent<EventHandler<FacebookProviderToken>> accessTokenProvidedEvent;
        
		public event EventHandler<FacebookProviderToken> AccessTokenProvidedEvent
		{
			add { accessTokenProvidedEvent += value; }
			remove { accessTokenProvidedEvent -= value; }
		}
		
		public void AccessTokenProvidedEventViewHandling(object sender, FacebookProviderToken e)
		{
			accessTokenProvidedEvent.SafeInvoke(this, e, log);
		}
    }
}
