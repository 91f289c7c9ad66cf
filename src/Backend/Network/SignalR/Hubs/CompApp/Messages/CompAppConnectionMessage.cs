/*
 * Message pairing a companion-app state, stored as Action, with its connection data.
 */
using System;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models;

namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages
{
    public class CompAppConnectionMessage
    {
        public CompAppConnectionMessage(CompAppState action, CompAppConnectionData data)
        {
            Data = data;
            Action = action;
        }
        
        public CompAppConnectionData Data { get; }
        
        public CompAppState Action { get; }
    }
}
