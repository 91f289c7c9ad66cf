/*
 * Unity component that bridges the game and a Braze adapter hosted in a headless browser
 * component. Awake adds that browser and subscribes to the adapter's state and message events, and
 * Initialize then stores the user id and starts the SDK. When the adapter later reports Ready, the
 * stored id is used to start a user session. Incoming in-app messages are kept in a queue and
 * announced through the event aggregator. Impression, button-click and removal calls only reach
 * the adapter once the user id is set and the adapter is Ready, and only for messages still in
 * that queue.
 */
using Caliburn.Micro;
using Sydenor.UI.Braze.Data;
using Sydenor.UI.Braze.Data.CustomEvent;
using PeldaRia.UI.Controller;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Sydenor.UI.Braze
{
	public class BrazeController : MonoBehaviourWithLog
	{
		private const string BrazeControllerGameObject = "BrazeController";

		/// <summary>
		/// Messages in arrival order. Entries leave only through RemoveInAppMessage or the clear in
		/// OnDestroy.
		/// </summary>
		private readonly List<InAppMessageData> messageQueue = new List<InAppMessageData>();
		private IEventAggregator messenger;

		/// <summary>
		/// Builds a new GameObject under the given parent and attaches the controller, which wires
		/// itself to the adapter in Awake.
		/// </summary>
		public static BrazeController CreateBrazeController(Transform parentTransform)
        {
			var brazeControllerGameObject = new GameObject(BrazeControllerGameObject)
			{
					transform =
					{
						parent = parentTransform,
					}
				};

			var brazeController = brazeControllerGameObject.AddComponent<BrazeController>();
			return brazeController;
		}

		public string BrazeUserId { get; private set; }

		private IBrazeAdapter BrazeAdapter { get; set; }

		/// <summary>
		/// Both conditions are needed: Initialize must have stored an id, and the adapter must have
		/// reached Ready.
		/// </summary>
		private bool IsBrazeReady => BrazeUserId != null && this.BrazeAdapter.State == BrazeAdapterState.Ready;

		public bool IsBrazeSupported => !(this.BrazeAdapter is BrazeAdapterStub);

        private void Awake()
		{
			this.messenger = IoC.Get<IEventAggregator>();

			// The adapter belongs to the headless browser component added here, so both live on
			// the same GameObject.
			var browser = gameObject.AddComponent<BrazeHeadlessBrowser>();
			this.BrazeAdapter = browser.BrazeAdapter;
			this.BrazeAdapter.StateChanged += this.AdapterOnStateChanged;
			this.BrazeAdapter.InAppMessageReceived += this.AdapterInAppMessageReceived;
        }

		void OnDestroy()
        {
			// Unsubscribes the handlers that Awake registered, so the adapter holds no references
			// to this destroyed component.
			this.BrazeAdapter.StateChanged -= this.AdapterOnStateChanged;
			this.BrazeAdapter.InAppMessageReceived -= this.AdapterInAppMessageReceived;
			this.messageQueue.Clear();
		}

		/// <summary>
		/// Only one call is allowed per instance. A null or empty id throws ArgumentNullException
		/// before anything is stored. A null sdkSettings throws only after the id is stored, so any
		/// later call throws InvalidOperationException.
		/// </summary>
		public void Initialize(BrazeSdkSettingsData sdkSettings, string brazeUserId)
		{
			if (string.IsNullOrEmpty(brazeUserId))
			{
				throw new ArgumentNullException(nameof(brazeUserId),
					$"'{nameof(brazeUserId)}' cannot be null or empty.");
			}
			if (this.BrazeUserId != null)
			{
				throw new InvalidOperationException(
					"Init can be called just once after instance of object is created.");
			}
			this.BrazeUserId = brazeUserId;

			if (sdkSettings == null)
            {
				throw new ArgumentNullException(nameof(sdkSettings));
			}
			// The adapter is only started here. Readiness arrives later through StateChanged,
			// which then starts the session.
			this.BrazeAdapter.InitializeSdk(sdkSettings);
		}

		/// <summary>
		/// Returns the oldest queued message without removing it, or null when the queue is empty.
		/// </summary>
		public InAppMessageData GetMessage()
		{
			return this.messageQueue.FirstOrDefault();
		}

		public void LogCustomEvent(IBrazeCustomEvent customEvent)
		{
			// If Braze is not ready or the event is null, nothing is sent and the warning below is
			// logged instead.
			if (this.IsBrazeReady && customEvent != null)
			{
				this.BrazeAdapter.LogCustomEvent(customEvent.FullName, customEvent.Properties);
				this.log.Info($"Braze LogCustom event '{customEvent.FullName}' has been fired.");
			}
			else this.log.Warn("Braze event name is null or empty for LogCustomEvent. Set properly BrazeDebugPanelCustomEvent.");
		}

		public void DebugWipe()
		{
			this.BrazeAdapter.WipeData();
		}

		/// <summary>
		/// Returns true only when the impression was forwarded. It returns false if Braze is not
		/// ready or the message is no longer queued.
		/// </summary>
		public bool LogInAppMessageImpression(InAppMessageData message)
		{
			if (this.IsBrazeReady && this.messageQueue.Contains(message))
			{
				this.BrazeAdapter.LogMessageImpression(message);
				return true;
			}

			return false;
		}

		public bool LogInAppMessageButtonClick(InAppMessageData message, InAppMessageButtonData button)
		{
			// The button must also belong to the message's own Buttons collection. A null message
			// or null Buttons gives false through the null-conditional chain.
			if (this.IsBrazeReady
				&& this.messageQueue.Contains(message)
				&& (message?.Buttons?.Contains(button) ?? false))
			{
				this.BrazeAdapter.LogInAppMessageButtonClick(message, button);
				return true;
			}

			return false;
		}

		public bool RemoveInAppMessage(InAppMessageData message)
		{
			// The message is dropped from the queue before the adapter is told to clean it, so
			// later GetMessage calls move on to the next message.
			if (this.IsBrazeReady && this.messageQueue.Contains(message))
			{
				this.messageQueue.Remove(message);
				this.BrazeAdapter.CleanInAppMessage(message);
				return true;
			}

			return false;
		}

		public void Destroy()
		{
			gameObject.Destroy();
		}

		/// <summary>
		/// Fires on every adapter state change. A session starts only on Ready, using whatever id
		/// Initialize stored, or null if Initialize has not run yet.
		/// </summary>
		private void AdapterOnStateChanged(object sender, BrazeAdapterStateEventArgs e)
		{
			if (this.log.IsDebugEnabled)
			{
				this.log.Debug($"AppBoyAdapter state changed - current state: {e.State}");
			}

			if (e.State == BrazeAdapterState.Ready)
			{
				this.BrazeAdapter.StartUserSession(this.BrazeUserId);
			}
		}

		/// <summary>
		/// Null messages are logged and discarded. Any other message is queued first and then
		/// published on a background thread, so subscribers can already find it through GetMessage.
		/// </summary>
		private void AdapterInAppMessageReceived(object sender, InAppMessageEventArgs messageReceivedMessage)
		{
			if (messageReceivedMessage.Message == null)
			{
				this.log.Error("BrazeController AdapterInAppMessageReceived failed. Message is null.");
				return;
			}

			this.messageQueue.Add(messageReceivedMessage.Message);
			this.log.Info("New inApp message has been received. Title:" + (messageReceivedMessage.Message.Title ?? "null") +
						  ", Message: " + (messageReceivedMessage.Message.Message ?? "null"));

			this.messenger.PublishOnBackgroundThread(new BrazeInAppMessageReceivedMessage(messageReceivedMessage.Message));
		}
	}
}
