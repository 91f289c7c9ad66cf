using System.Collections.Generic;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI
{
	/// <summary>
	/// Receives Braze in-app message and authentication callbacks by method name. It either
	/// forwards messages or holds them in MessageQueue depending on State.
	/// </summary>
	public class BrazeMobileCallback : MonoBehaviourWithLog
	{
		public event System.EventHandler<string> InAppMessageReceived;

		#region Variables
		/// <summary>
		/// Messages pending to notify to the callback or coming after the state has been disposed, to avoid hanging callbacks to an abandoned reference.
		/// This will be cleared after the messages are notified to the interested reference.
		/// </summary>
		/// <remarks>
		/// This might not be perfect but prevents the problem where the BrazeAdapter references is lost but Braze still has a handle on it, causing it to
		/// receive late events that it can't process.  Unless there is like a min/max message limit like 2/5 there won't be a problem.
		/// </remarks>
		public readonly List<string> MessageQueue = new List<string>();

		/// <summary>
		/// The state of the Braze adapter, which controls whether to process messages or enqueue them for later when the adapter gets created.
		/// </summary>
		public Braze.BrazeAdapterState State { get; set; }
		#endregion Variables

		private void Start()
		{
		}

		public void InAppMessageReceivedCallback(string message)
		{
			// Each message is written to both the NLog logger and the Unity console.
			log.Debug("SydenorMobile:Braze new InApp message:" + message);
			Debug.Log("SydenorMobile:Braze new InApp message:" + message);

			// notify message either to whoever it's listening or to the queue to notify later when we're in good shape
			if (State == Braze.BrazeAdapterState.Ready)
			{
				// Messages are forwarded only when State is Ready. With no subscriber, the message
				// is dropped and not queued.
				InAppMessageReceived?.Invoke(this, message);
			} else {
				// In every other state the message is kept in MessageQueue. This class never
				// drains the queue; whoever reads MessageQueue has to notify and clear it.
				MessageQueue.Add(message);
			}
		}

		public void SdkAuthenticationFailureCallback(string message)
		{
			// An authentication failure is only logged here; nothing is retried or queued.
			log.Error("SydenorMobile:Braze SdkAuthenticationFailureCallback: " + message);
			// This is an indicator that either your signature algo is not up to date or you have forgotten to set the proper API base endpoint.
			Debug.LogError("SydenorMobile:Braze SdkAuthenticationFailureCallback: " + message);
		}
	}
}
