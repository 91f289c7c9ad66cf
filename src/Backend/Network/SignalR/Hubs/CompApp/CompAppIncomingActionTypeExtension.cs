namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp
{
	/// <summary>
	/// Definition of extension methods for CompAppIncomingActionType.
	/// </summary>
	public static class CompAppIncomingActionTypeExtension
	{
		/// <summary>
		/// Valid action to be used in StartTrainingSession process.
		/// </summary>
		/// <param name="actionType">To which extension method belongs</param>
		/// <returns><code>true</code> if action type valid for StartTrainingSession process otherwise returns <code>false</code></returns>
		public static bool IsStartTrainingSessionAction(this CompAppIncomingActionType actionType)
		{
			// Lists the actions that start a session; ProcessMessage accepts these only when no
			// ride is running.
			switch (actionType)
			{
				case CompAppIncomingActionType.StartRace:
				case CompAppIncomingActionType.StartGroupRide:
				case CompAppIncomingActionType.StartTraining:
				case CompAppIncomingActionType.StartTimeTrial:
				case CompAppIncomingActionType.StartWorkout:
					return true;
				default:
					return false;
			}
		}
	}
}
