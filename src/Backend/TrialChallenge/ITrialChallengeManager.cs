/*
 * Tracks a trial challenge. Init is a separate setup call, and GetTrialChallenge returns the
 * challenge. Tasks are marked done through SaveCompletedTaskAsync and queried through
 * IsTaskCompleted, AllCompleted and GetCompletedTasks, which returns strings. A task run is tied
 * to a session Guid: StartTrialChallengeTask opens it, and FinishChallengeTaskActivity closes it
 * with the training's analytics.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.TrialChallenge.Model;

namespace Sydenor.Backend.TrialChallenge
{
    public interface ITrialChallengeManager
    {
        bool AllCompleted { get; }

        void Init();

        TrialChallengeData GetTrialChallenge();
        
        Task SaveCompletedTaskAsync(TrialChallengeTaskData task);

        IReadOnlyCollection<string> GetCompletedTasks();

        bool IsTaskCompleted(TrialChallengeTaskData task);

        void StartTrialChallengeTask(TrialChallengeTaskData taskData, Guid sessionId);

        Task FinishChallengeTaskActivity(IAnalyticTraining training, Guid sessionId);

        string GetChallengeDetailUrl(TrialChallengeTaskData trialChallengeTask);
    }
}
