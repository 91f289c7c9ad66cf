/*
 * Event arguments that carry an app state snapshot to handlers of a state-change event.
 */
using System;
using Sydenor.Backend.Network.SignalR.AppState.Models;

namespace Sydenor.Backend.Network.SignalR.AppState
{
    public class AppStateEventArgs : EventArgs
    {
        public AppStateEventArgs(AppStateData appState)
        {
            AppState = appState;
        }

        public AppStateData AppState { get; }
    }
}
