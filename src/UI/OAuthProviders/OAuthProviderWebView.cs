/*
 * Defines the token result of an OAuth login and a base web view that runs the login in an
 * embedded browser. When the browser is ready, the view first deletes any cookie whose domain
 * contains a subclass-chosen string, if one is given, and then navigates to the subclass's login
 * URL. Every loaded URL is checked against the expected redirect. On a match the subclass parses a
 * token from that URL, and the token is raised through a weak event via ExceptionUtils.SafeInvoke.
 */
using System;
using System.Linq;
using PeldaRia.Utils;
using Sydenor.UI.WebBrowser;
using UnityEngine;
using UnityEngine.UI;
using ZenFulcrum.EmbeddedBrowser;

namespace Sydenor.UI.OAuthProviders
{
	public class OAuthProviderToken
	{
		public string AccessToken { get; set; }

		public string Error { get; set; }

		public string ErrorReason { get; set; }

		public string ErrorDescription { get; set; }

		public bool HasError
		{
			// Concatenating the three fields means any single non-empty field marks an error, and
			// null fields count as empty.
			get { return !string.IsNullOrEmpty(Error + ErrorReason + ErrorDescription); }
		}
	}

	public abstract class OAuthProviderWebView<TProviderToken> : WebView where TProviderToken : OAuthProviderToken
	{
		public event EventHandler<TProviderToken> AccessTokenProvidedEvent
		{
			add { accessTokenProvidedEvent += value; }
			remove { accessTokenProvidedEvent -= value; }
		}

		private WeakEvent<EventHandler<TProviderToken>> accessTokenProvidedEvent;

		protected abstract string BuildRequestedLoginUrl();

		protected abstract bool IsExpectedRedirectUri(Uri uri);

		protected abstract TProviderToken ExtractProviderToken(Uri uri);

		protected virtual string CookieDomainToClean { get; }

		protected bool CookieInitialCleanUpDone { get; private set; }

		protected void InitRequestParams()
		{
			// BuildRequestedLoginUrl is called twice. Url is only assigned when the result is
			// non-empty, otherwise it is left unchanged.
			if (!string.IsNullOrEmpty(BuildRequestedLoginUrl()))
			{
				this.Url = BuildRequestedLoginUrl();
			}
		}

		protected override void OnUrlLoaded(Uri loadedUrl)
		{
			if(IsExpectedRedirectUri(loadedUrl))
			{
				var providerToken = ExtractProviderToken(loadedUrl);
				OnAccessTokenProvided(providerToken);
			}
		}

		protected override void OnBrowserReady()
		{
			if (string.IsNullOrEmpty(CookieDomainToClean))
			{
				CookieInitialCleanUpDone = true;
				InitRequestParams();
			}
			else
			{
				// The domain is read once into a local, so the asynchronous callback filters on
				// this value.
				var domainToClean = CookieDomainToClean;
				Browser.CookieManager.GetCookies().Then(list =>
				{
					list.ForEach(c =>
					{
						if (c.domain.Contains(domainToClean))
							c.Delete();
					});
					// The flag is set and navigation starts only inside the callback, after the
					// cookie list has arrived and the deletions have been issued.
					CookieInitialCleanUpDone = true;
					InitRequestParams();
				}).Done();
			}
		}

		private void OnAccessTokenProvided(TProviderToken e)
		{
			ExceptionUtils.SafeInvoke(accessTokenProvidedEvent, new object[] { this, e }, log);
		}
	}
}
