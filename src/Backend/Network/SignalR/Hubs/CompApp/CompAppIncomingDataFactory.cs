/*
 * Turns the action name and raw data string of a CompAppAction call into a CompAppActionMessage
 * with the matching CompAppIncomingActionType. The five start-session names, closeSummary,
 * changePosition and dialogAction produce generic messages typed by their payload model and keep
 * the data string. The other names produce plain messages and drop the data. Matching is exact and
 * case-sensitive, and CompAppHub catches and logs the exceptions thrown for null or unknown names.
 */
using System;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction;
using static Sydenor.Backend.Network.SignalR.AppState.Models.AppTrainingSessionData;

namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp
{
	/// <summary>
	/// Factory which helps to create message for action processing from data received from CompApp.
	/// </summary>
	public static class CompAppIncomingDataFactory
	{
		/// <summary>
		/// Create message based on data received from CompApp.
		/// </summary>
		public static CompAppActionMessage CreateMessage(string action, string data)
		{
			// Null gets its own exception type; without this check it would fall through the
			// switch to the unsupported-value exception.
			if (action == null) throw new ArgumentNullException(nameof(action));

			switch (action)
			{
				case "startRace":
					return new CompAppActionMessage<CompAppStartTrainingSessionAction>(CompAppIncomingActionType.StartRace, data);
				case "startGroupRide":
					return new CompAppActionMessage<CompAppStartTrainingSessionAction>(CompAppIncomingActionType.StartGroupRide, data);
				case "startTraining":
					return new CompAppActionMessage<CompAppStartTrainingSessionAction>(CompAppIncomingActionType.StartTraining, data);
				case "startTimeTrial":
					return new CompAppActionMessage<CompAppStartTrainingSessionAction>(CompAppIncomingActionType.StartTimeTrial, data);
				case "startWorkout":
					// startWorkout is the only start action with its own payload type; the other
					// four share CompAppStartTrainingSessionAction.
					return new CompAppActionMessage<CompAppStartWorkoutAction>(CompAppIncomingActionType.StartWorkout, data);
				case "start":
					// Control actions like this one carry no payload, so the data argument is
					// ignored.
					return new CompAppActionMessage(CompAppIncomingActionType.Start);
				case "resume":
					return new CompAppActionMessage(CompAppIncomingActionType.Resume);
				case "pause":
					return new CompAppActionMessage(CompAppIncomingActionType.Pause);
				case "stop":
					return new CompAppActionMessage(CompAppIncomingActionType.Stop);
				case "skipInterval":
					return new CompAppActionMessage(CompAppIncomingActionType.SkipInterval);
				case "increasePower":
					return new CompAppActionMessage(CompAppIncomingActionType.IncreasePower);
				case "decreasePower":
					return new CompAppActionMessage(CompAppIncomingActionType.DecreasePower);
				case "resetPower":
					return new CompAppActionMessage(CompAppIncomingActionType.ResetPower);
				case "createLap":
					return new CompAppActionMessage(CompAppIncomingActionType.CreateLap);
				case "endWarmup":
					return new CompAppActionMessage(CompAppIncomingActionType.EndWarmup);
				case "endCooldown":
					return new CompAppActionMessage(CompAppIncomingActionType.EndCooldown);
				case "toggleGui":
					return new CompAppActionMessage(CompAppIncomingActionType.ToggleGui);
				case "setCameraModeAutoPanorama":
					return new CompAppActionMessage(CompAppIncomingActionType.SetCameraModeAutoPanorama);
				case "setCameraModeRearView":
					return new CompAppActionMessage(CompAppIncomingActionType.SetCameraModeRearView);
				case "setCameraModeFrontView":
					return new CompAppActionMessage(CompAppIncomingActionType.SetCameraModeFrontView);
				case "closeSummary":
					// The last three actions carry payloads again, each with its own model type.
					return new CompAppActionMessage<CompAppCloseSummaryData>(CompAppIncomingActionType.CloseSummary, data);
				case "changePosition":
					return new CompAppActionMessage<CompAppChangePositionData>(CompAppIncomingActionType.ChangePosition, data);
				case "dialogAction":
					return new CompAppActionMessage<CompAppDialogActionData>(CompAppIncomingActionType.DialogAction, data);
			}

			// Any other name ends here, including a different casing such as "StartRace".
			throw new ArgumentException("Unsupported value of parameter action. " +
			                            $"Value [{action}] not supported");
		}
	}
}
