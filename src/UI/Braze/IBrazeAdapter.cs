using System;
using System.Collections.Generic;
using Sydenor.UI.Braze.Data;

namespace Sydenor.UI.Braze
{
	/// <summary>
	/// One binding of the Braze SDK (mobile, JS in a headless browser, or none).
	/// </summary>
	public interface IBrazeAdapter
	{
		BrazeAdapterState State { get; }

		event EventHandler<InAppMessageEventArgs> InAppMessageReceived;

		event EventHandler<BrazeAdapterStateEventArgs> StateChanged;

		void InitializeSdk(BrazeSdkSettingsData settings);

		bool StartUserSession(string brazeUserId);

		void WipeData();

		void LogCustomEvent(string eventName, Dictionary<string, object> properties);

		void LogMessageImpression(InAppMessageData message);

		void LogInAppMessageButtonClick(InAppMessageData message, InAppMessageButtonData button);

		void CleanInAppMessage(InAppMessageData message);
	}
}
