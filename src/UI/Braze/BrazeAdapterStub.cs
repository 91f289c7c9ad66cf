/*
 * Implements the adapter contract with no effect: it always reports state None, StartUserSession
 * always returns false, and the two events are never raised because nothing in the class invokes
 * them. BrazeController checks for this exact type in IsBrazeSupported, so holding a stub makes
 * the controller report Braze as unsupported. Since its state never becomes Ready, the
 * controller's ready-gated calls all return early when it holds a stub.
 */
using Sydenor.UI.Braze.Data;
using System;
using System.Collections.Generic;

namespace Sydenor.UI.Braze
{
	public class BrazeAdapterStub : IBrazeAdapter
	{
		public BrazeAdapterState State => BrazeAdapterState.None;

		public event EventHandler<Data.InAppMessageEventArgs> InAppMessageReceived;
		public event EventHandler<BrazeAdapterStateEventArgs> StateChanged;

		public void InitializeSdk(BrazeSdkSettingsData settings)
		{
		}

		public bool StartUserSession(string brazeUserId)
		{
			// Always false, meaning no session was started.
			return false;
		}

		public void WipeData()
		{
		}

		public void LogCustomEvent(string eventName, Dictionary<string, object> properties)
		{
		}

		public void LogMessageImpression(InAppMessageData message)
		{
		}

		public void LogInAppMessageButtonClick(InAppMessageData message, InAppMessageButtonData button)
		{
		}

		public void CleanInAppMessage(InAppMessageData message)
		{
		}
	}
}
