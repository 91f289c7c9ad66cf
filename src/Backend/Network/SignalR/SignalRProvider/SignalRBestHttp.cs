/*
 * Adapts a BestHTTP SignalR Core HubConnection to ISignalRProvider. ConnectAsync builds a fresh
 * connection on every call, closing any previous one first, and wires its connected, closed and
 * error events to OnConnectionStateChange and OnError. CleanSignalRConnection unhooks those events
 * and drops the connection after a disconnect or a failure. On and SendAsync forward to the
 * current connection, so they need ConnectAsync to have created one, and handlers registered with
 * On are lost when a later ConnectAsync replaces the connection.
 */
using System;
using System.Threading.Tasks;
using BestHTTP.PlatformSupport.Memory;
using BestHTTP.SignalRCore;
using Newtonsoft.Json;

namespace Sydenor.Backend.Network.SignalR.SignalRProvider
{
    public class SignalRBestHttp : ISignalRProvider
    {
        /// <summary>
        /// Null until InitConnection runs, and set back to null by CleanSignalRConnection.
        /// </summary>
        private BestHTTP.SignalRCore.HubConnection signalRConnection;

		public event Action OnConnectionStateChange;
		public event Action<string> OnError;
		
		private Uri Uri { get; }
		
		public SignalRStateType State
		{
			get
			{
				// With no connection the state reads as Initial, the same as the library's Initial
				// state and any state not listed below.
				if (signalRConnection == null)
				{
					return SignalRStateType.Initial;
				}
                
				switch (signalRConnection.State)
				{
					case ConnectionStates.Authenticating:
						return SignalRStateType.Authenticating;
					case ConnectionStates.Closed:
						return SignalRStateType.Closed;
					case ConnectionStates.Connected:
						return SignalRStateType.Connected;
					case ConnectionStates.Initial:
						return SignalRStateType.Initial;
					case ConnectionStates.Negotiating:
						return SignalRStateType.Negotiating;
					case ConnectionStates.Reconnecting:
						return SignalRStateType.Reconnecting;
					case ConnectionStates.Redirected:
						return SignalRStateType.Redirected;
					case ConnectionStates.CloseInitiated:
						return SignalRStateType.CloseInitiated;
					default:
						return SignalRStateType.Initial;
				}
			}
		}

		public IAuthenticationProvider AuthenticationProvider { get; }
		/// <summary>
		/// The policy is copied into the connection only when InitConnection runs, so a change
		/// takes effect on the next ConnectAsync.
		/// </summary>
		public IRetryPolicy ReconnectPolicy { get; set; }

		public SignalRBestHttp(Uri uri, IAuthenticationProvider authenticationProvider)
		{
			Uri = uri;
			AuthenticationProvider = authenticationProvider;
		}
		
		
        public async Task ConnectAsync()
        {
            try
            {
                // The old connection is closed first so that its event handlers are detached
                // before the field is replaced.
                if (signalRConnection != null)
                {
                    await DisconnectAsync();
                }

                InitConnection();
                await signalRConnection.ConnectAsync();
            }
            catch
            {
                // If building or opening the connection fails, its handlers are detached and the
                // field cleared before rethrowing, so the next call starts without a connection.
                CleanSignalRConnection();
                throw;
            }
        }

        public async Task DisconnectAsync()
        {
            if (signalRConnection == null)
            {
                return;
            }

            // When a close is already under way, this returns without waiting, and the connection
            // and its handlers stay in place.
            if (signalRConnection.State == ConnectionStates.CloseInitiated)
            {
                return;
            }

            try
            {
                await signalRConnection.CloseAsync();
                // Handlers are detached only after CloseAsync completes; the catch below does the
                // same when it throws.
                CleanSignalRConnection();
            }
            catch 
            {
                CleanSignalRConnection();
                throw;
            }
        }

        /// <summary>
        /// Handlers go to the connection that exists now; a null connection here means ConnectAsync
        /// has not run.
        /// </summary>
        public void On(string methodName, Action callback)
        {
            signalRConnection.On(methodName, callback);
        }

        public void On<T1>(string methodName, Action<T1> callback)
        {
            signalRConnection.On(methodName, callback);
        }

        public void On<T1, T2>(string methodName, Action<T1, T2> callback)
        {
            signalRConnection.On(methodName, callback);
        }

        public void On<T1, T2, T3>(string methodName, Action<T1, T2, T3> callback)
        {
            signalRConnection.On(methodName, callback);
        }

        public async Task<object> SendAsync(string target, params object[] args)
        {
            return await signalRConnection.SendAsync(target, args);
        }
        
        public async Task<object> SendAsync(string target, System.Threading.CancellationToken cancellationToken = default, params object[] args)
        {
            return await signalRConnection.SendAsync(target, cancellationToken, args);
        }
        
        private void InitConnection()
        {
            // Messages use the JSON protocol with the Newtonsoft-based encoder defined below.
            signalRConnection = new HubConnection(Uri, new JsonProtocol(new SignalRBestHttpJsonEncoder()))
            {
                AuthenticationProvider = AuthenticationProvider,
                ReconnectPolicy = ReconnectPolicy
            };

            signalRConnection.OnConnected += SignalRConnectionOnConnected;
            signalRConnection.OnError += SignalRConnectionOnError;
            signalRConnection.OnClosed += SignalRConnectionOnClosed;
        }

        private void SignalRConnectionOnClosed(HubConnection obj)
        {
            OnConnectionStateChange?.Invoke();
        }

        private void SignalRConnectionOnConnected(HubConnection obj)
        {
            OnConnectionStateChange?.Invoke();
        }

        /// <summary>
        /// Only the error message is forwarded; the connection argument is dropped.
        /// </summary>
        private void SignalRConnectionOnError(HubConnection arg1, string arg2)
        {
            OnError?.Invoke(arg2);
        }

        private void CleanSignalRConnection()
        {
            signalRConnection.OnConnected -= SignalRConnectionOnConnected;
            signalRConnection.OnError -= SignalRConnectionOnError;
            signalRConnection.OnClosed -= SignalRConnectionOnClosed;
            signalRConnection = null;
        }
    }
}
