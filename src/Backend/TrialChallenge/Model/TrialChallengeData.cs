/*
 * Extends ChallengeData with the task list read from the JSON member "tasks".
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Sydenor.Backend.Challenge;

namespace Sydenor.Backend.TrialChallenge.Model
{
	public class TrialChallengeData : ChallengeData
	{
		[DataMember(Name = "tasks")] public List<TrialChallengeTaskData> Tasks { get; set; }
	}
}
