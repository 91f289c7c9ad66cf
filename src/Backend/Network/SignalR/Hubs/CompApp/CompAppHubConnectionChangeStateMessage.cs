namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp
{
	/// <summary>
	/// Connection change state message for communication with CompApp
	/// </summary>
	public class CompAppHubConnectionChangeStateMessage
	{
		/// <summary>
		/// Obtain actual state
		/// </summary>
		public SignalRStateType SignalRState { get; }
		
		/// <summary>
		/// Get notification message if there was some error
		/// </summary>
		public string Message { get; } = string.Empty;

		/// <summary>
		/// Used for plain state changes; Message stays empty.
		/// </summary>
		public CompAppHubConnectionChangeStateMessage(SignalRStateType signalRState)
		{
			SignalRState = signalRState;
		}

		/// <summary>
		/// Used when connecting fails; message holds the exception text.
		/// </summary>
		public CompAppHubConnectionChangeStateMessage(SignalRStateType signalRState, string message)
		{
			SignalRState = signalRState;
			Message = message;
		}
	}
}
