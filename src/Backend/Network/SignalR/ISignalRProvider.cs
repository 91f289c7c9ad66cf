/*
 * Wraps a BestHTTP SignalR Core connection behind a small contract. It can connect and disconnect,
 * send invocations by target name, and register handlers with On for up to three arguments. It
 * also exposes the connection state as SignalRStateType, the authentication provider and a
 * reconnect policy that can be set.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BestHTTP.SignalRCore;

namespace Sydenor.Backend.Network.SignalR
{
    public enum SignalRStateType
    {
        Initial,
        Authenticating,
        Negotiating,
        Redirected,
        Reconnecting,
        Connected,
        CloseInitiated,
        Closed
    }
    
    public interface ISignalRProvider
    {
        /// <summary>
        /// The event carries no arguments, so handlers read State to learn the new state.
        /// </summary>
        event Action OnConnectionStateChange;
        event Action<string> OnError;

        Task ConnectAsync();
        Task DisconnectAsync();

        Task<object> SendAsync(string target, params object[] args);
        Task<object> SendAsync(string target, CancellationToken cancellationToken = default, params object[] args);
        
        SignalRStateType State { get; }
        
        IAuthenticationProvider AuthenticationProvider { get; }
        IRetryPolicy ReconnectPolicy { get; set; }

        public void On(string methodName, Action callback);
        public void On<T1>(string methodName, Action<T1> callback);
        public void On<T1, T2>(string methodName, Action<T1, T2> callback);
        public void On<T1, T2, T3>(string methodName, Action<T1, T2, T3> callback);
    }
}
