/*
 * Wraps a TrialChallengeData instance in a message object; Data stays settable after construction.
 */
using Sydenor.Backend.TrialChallenge.Model;

namespace Sydenor.Backend.TrialChallenge
{
public class TrialChallengeDataRefreshedMessage
{
    public TrialChallengeData Data { get; set; }

    public TrialChallengeDataRefreshedMessage(TrialChallengeData data)
    {
        Data = data;
    }
}
}
