namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp
{
    /// <summary>
    /// Numeric values are explicit so stored or transmitted codes stay stable.
    /// </summary>
    public enum CompAppState
    {
        Unknown = 0,
        Connected = 1,
        Disconnected = 2,
        
        //The device is not assigned to any user
        NotRegistered = 3
    }
}
