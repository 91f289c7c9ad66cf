// Part of the servers' stand-in: the companion-app hub (SignalR) that the app's CompAppHub joins at
// /hub with the user's access token.
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;

namespace Sydenor.Server
{
    /// <summary>
    /// Takes what the app sends - Handshake, StateUpdate and RideData, each one JSON text - and
    /// hands it to the phone's side (CompAppHubPhone), which also sends to the app. Only
    /// connections that CompAppHubEndpoints let through (a valid token) reach it.
    /// </summary>
    public class CompAppHub : Hub
    {
        private readonly CompAppHubPhone phone;

        public CompAppHub(CompAppHubPhone phone)
        {
            this.phone = phone;
        }

        private int UserId
        {
            get { return (int)Context.GetHttpContext().Items[CompAppHubEndpoints.UserIdItem]; }
        }

        public override Task OnConnectedAsync()
        {
            phone.Connected(UserId, Context);
            return Task.CompletedTask;
        }

        public override Task OnDisconnectedAsync(Exception exception)
        {
            phone.Disconnected(Context.ConnectionId);
            return Task.CompletedTask;
        }

        public void Handshake(string data)
        {
            phone.Received(UserId, nameof(Handshake), data);
        }

        public void StateUpdate(string data)
        {
            phone.Received(UserId, nameof(StateUpdate), data);
        }

        public void RideData(string data)
        {
            phone.Received(UserId, nameof(RideData), data);
        }
    }
}
