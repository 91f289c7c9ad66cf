// Stand-in for BestHTTP's SignalR Core HubConnection: hands on to Microsoft.AspNetCore.SignalR.Client, keeping BestHTTP's
// connection states, its events and handlers on the main thread, its authentication provider, reconnect policy and encoder.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using BestHTTP.PlatformSupport.Memory;
using Caliburn.Micro;
using Microsoft.AspNetCore.SignalR.Client;
using MsHubConnection = Microsoft.AspNetCore.SignalR.Client.HubConnection;

namespace BestHTTP.SignalRCore
{
    public sealed class HubConnection
    {
        private readonly List<Action<MsHubConnection>> registrations = new List<Action<MsHubConnection>>();
        private readonly object sync = new object();
        private MsHubConnection connection;

        public HubConnection(Uri hubUri, JsonProtocol protocol)
        {
            Uri = hubUri;
            Protocol = protocol;
        }

        public event Action<HubConnection> OnConnected;

        public event Action<HubConnection, string> OnError;

        public event Action<HubConnection> OnClosed;

        public Uri Uri { get; }

        public JsonProtocol Protocol { get; }

        public ConnectionStates State { get; private set; } = ConnectionStates.Initial;

        public IAuthenticationProvider AuthenticationProvider { get; set; }

        /// <summary>
        /// Read when ConnectAsync builds the connection; null means no automatic reconnect.
        /// </summary>
        public IRetryPolicy ReconnectPolicy { get; set; }

        /// <summary>
        /// Authenticates first when the provider asks for it, then negotiates and starts the
        /// connection. A failure raises OnError, leaves the state Closed and is thrown.
        /// </summary>
        public async Task<HubConnection> ConnectAsync()
        {
            if (State != ConnectionStates.Initial && State != ConnectionStates.Closed)
            {
                return this;
            }

            try
            {
                if (AuthenticationProvider != null && AuthenticationProvider.IsPreAuthRequired)
                {
                    State = ConnectionStates.Authenticating;
                    await AuthenticateAsync().ConfigureAwait(false);
                }

                State = ConnectionStates.Negotiating;
                var newConnection = BuildConnection();
                lock (sync)
                {
                    connection = newConnection;
                    foreach (var registration in registrations)
                    {
                        registration(newConnection);
                    }
                }

                await newConnection.StartAsync().ConfigureAwait(false);
                State = ConnectionStates.Connected;
            }
            catch (Exception e)
            {
                State = ConnectionStates.Closed;
                await DropConnectionAsync().ConfigureAwait(false);
                Raise(() => OnError?.Invoke(this, e.Message));
                throw;
            }

            Raise(() => OnConnected?.Invoke(this));
            return this;
        }

        /// <summary>
        /// Stops the connection and raises OnClosed before the returned task completes.
        /// </summary>
        public async Task<HubConnection> CloseAsync()
        {
            if (State == ConnectionStates.Closed || State == ConnectionStates.CloseInitiated)
            {
                return this;
            }

            State = ConnectionStates.CloseInitiated;
            AuthenticationProvider?.Cancel();
            await DropConnectionAsync().ConfigureAwait(false);
            State = ConnectionStates.Closed;
            Raise(() => OnClosed?.Invoke(this));
            return this;
        }

        public void On(string methodName, Action callback)
        {
            Register(methodName, Type.EmptyTypes, _ => callback());
        }

        public void On<T1>(string methodName, Action<T1> callback)
        {
            Register(methodName, new[] { typeof(JsonElement) },
                args => callback(Decode<T1>(args[0])));
        }

        public void On<T1, T2>(string methodName, Action<T1, T2> callback)
        {
            Register(methodName, new[] { typeof(JsonElement), typeof(JsonElement) },
                args => callback(Decode<T1>(args[0]), Decode<T2>(args[1])));
        }

        public void On<T1, T2, T3>(string methodName, Action<T1, T2, T3> callback)
        {
            Register(methodName, new[] { typeof(JsonElement), typeof(JsonElement), typeof(JsonElement) },
                args => callback(Decode<T1>(args[0]), Decode<T2>(args[1]), Decode<T3>(args[2])));
        }

        public Task<object> SendAsync(string target, params object[] args)
        {
            return SendAsync(target, CancellationToken.None, args);
        }

        /// <summary>
        /// Each argument is written by the protocol's encoder and sent as that JSON. The task
        /// completes once the message is sent, with no result.
        /// </summary>
        public async Task<object> SendAsync(string target, CancellationToken cancellationToken = default, params object[] args)
        {
            MsHubConnection current;
            lock (sync)
            {
                current = connection;
            }

            if (current == null || State != ConnectionStates.Connected)
            {
                throw new InvalidOperationException($"Hub connection is not connected (state {State}).");
            }

            var encoded = (args ?? Array.Empty<object>()).Select(Encode).Cast<object>().ToArray();
            await current.SendCoreAsync(target, encoded, cancellationToken).ConfigureAwait(false);
            return null;
        }

        private MsHubConnection BuildConnection()
        {
            var url = AuthenticationProvider?.PrepareUri(Uri) ?? Uri;
            var builder = new HubConnectionBuilder()
                .WithUrl(url, options => options.AccessTokenProvider = ProvideAccessTokenAsync);
            if (ReconnectPolicy != null)
            {
                builder.WithAutomaticReconnect(new RetryPolicyAdapter(ReconnectPolicy));
            }

            var built = builder.Build();
            built.Closed += OnConnectionClosed;
            built.Reconnecting += _ =>
            {
                State = ConnectionStates.Reconnecting;
                return Task.CompletedTask;
            };
            built.Reconnected += _ =>
            {
                State = ConnectionStates.Connected;
                return Task.CompletedTask;
            };
            return built;
        }

        /// <summary>
        /// A connection that drops (and is not being reconnected) raises OnError with the reason,
        /// or OnClosed when the server closed it cleanly.
        /// </summary>
        private Task OnConnectionClosed(Exception error)
        {
            if (State == ConnectionStates.CloseInitiated || State == ConnectionStates.Closed)
            {
                return Task.CompletedTask;
            }

            State = ConnectionStates.Closed;
            if (error != null)
            {
                Raise(() => OnError?.Invoke(this, error.Message));
            }
            else
            {
                Raise(() => OnClosed?.Invoke(this));
            }

            return Task.CompletedTask;
        }

        private async Task DropConnectionAsync()
        {
            MsHubConnection current;
            lock (sync)
            {
                current = connection;
                connection = null;
            }

            if (current == null)
            {
                return;
            }

            try
            {
                await current.StopAsync().ConfigureAwait(false);
            }
            finally
            {
                current.Closed -= OnConnectionClosed;
                await current.DisposeAsync().ConfigureAwait(false);
            }
        }

        private Task AuthenticateAsync()
        {
            var provider = AuthenticationProvider;
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            OnAuthenticationSuccededDelegate succeeded = null;
            OnAuthenticationFailedDelegate failed = null;
            succeeded = _ =>
            {
                provider.OnAuthenticationSucceded -= succeeded;
                provider.OnAuthenticationFailed -= failed;
                done.TrySetResult(true);
            };
            failed = (_, reason) =>
            {
                provider.OnAuthenticationSucceded -= succeeded;
                provider.OnAuthenticationFailed -= failed;
                done.TrySetException(new InvalidOperationException("Authentication failed: " + reason));
            };
            provider.OnAuthenticationSucceded += succeeded;
            provider.OnAuthenticationFailed += failed;
            provider.StartAuthentication();
            return done.Task;
        }

        /// <summary>
        /// The provider puts its credentials on a request to the hub; the bearer token of its
        /// Authorization header is what the Microsoft client sends.
        /// </summary>
        private Task<string> ProvideAccessTokenAsync()
        {
            if (AuthenticationProvider == null)
            {
                return Task.FromResult<string>(null);
            }

            var request = new HTTPRequest(Uri);
            AuthenticationProvider.PrepareRequest(request);
            var authorization = request.GetFirstHeaderValue("Authorization");
            const string bearer = "Bearer ";
            if (authorization != null && authorization.StartsWith(bearer, StringComparison.OrdinalIgnoreCase))
            {
                return Task.FromResult(authorization.Substring(bearer.Length));
            }

            return Task.FromResult<string>(null);
        }

        /// <summary>
        /// Kept for every connection this object builds. Each call of a server method is handed
        /// to the main thread, in the order the calls arrive.
        /// </summary>
        private void Register(string methodName, Type[] parameterTypes, Action<object[]> handler)
        {
            Action<MsHubConnection> registration = target => target.On(methodName, parameterTypes, (args, _) =>
            {
                Caliburn.Micro.Execute.BeginOnUIThread(() => handler(args));
                return Task.CompletedTask;
            }, null);

            lock (sync)
            {
                registrations.Add(registration);
                if (connection != null)
                {
                    registration(connection);
                }
            }
        }

        private T Decode<T>(object argument)
        {
            var json = argument is JsonElement element ? element.GetRawText() : "null";
            var bytes = Encoding.UTF8.GetBytes(json);
            return Protocol.Encoder.DecodeAs<T>(new BufferSegment(bytes, 0, bytes.Length));
        }

        private JsonElement Encode(object argument)
        {
            var segment = Protocol.Encoder.Encode(argument);
            var count = segment.Count;
            // The encoder ends each value with the record separator, which is not part of the JSON.
            if (count > 0 && segment.Data[segment.Offset + count - 1] == 0x1E)
            {
                count--;
            }

            using (var document = JsonDocument.Parse(new ReadOnlyMemory<byte>(segment.Data, segment.Offset, count)))
            {
                return document.RootElement.Clone();
            }
        }

        /// <summary>
        /// Events reach their handlers on the main thread, as BestHTTP delivers them; a handler's
        /// exception does not break the connection.
        /// </summary>
        private static void Raise(Action action)
        {
            try
            {
                Caliburn.Micro.Execute.OnUIThread(action);
            }
            catch (Exception)
            {
            }
        }
    }
}
