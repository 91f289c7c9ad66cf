/*
 * Holds the trial challenge data and tracks which task is current, so the trial card can show it
 * and act on it. Set stores the data and the days left, then moves to the first incomplete task.
 * CurrentTask, PreviousTask and NextTask are read around that index. The start and detail calls
 * pass the current task, or its detail URL from the manager resolved in Awake, to actions assigned
 * by the owner.
 */
using System;
using Sydenor.Backend.TrialChallenge;
using Sydenor.Backend.TrialChallenge.Model;
using Sydenor.UI.Common;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Dashboard.Challenge
{
    public class TrialChallengeViewController : ViewController
    {
        private ITrialChallengeManager trialChallengeManager;

        private int currentTaskIndex;

        public Action<TrialChallengeTaskData> StartTrialTaskAction { get; set; }
        public Action<string> OpenTrialTaskDetailAction { get; set; }

        public TrialChallengeData TrialChallenge { get; private set; }

        protected override void Awake()
        {
            base.Awake();

            trialChallengeManager = Caliburn.Micro.IoC.Get<ITrialChallengeManager>();
        }

        public int CurrentTaskIndex
        {
            get => currentTaskIndex;

            private set
            {
                if (value < 0)
                {
                    currentTaskIndex = 0;
                    return;
                }

                // Out-of-range values are clamped: with 3 tasks, 5 becomes 2 and -1 becomes 0.
                if (value > TrialChallenge.Tasks.Count - 1)
                {
                    currentTaskIndex = TrialChallenge.Tasks.Count - 1;
                    return;
                }
                
                currentTaskIndex = value;

            }
        }

        public TrialChallengeTaskData CurrentTask => TrialChallenge.Tasks[CurrentTaskIndex];

        public TrialChallengeTaskData PreviousTask
        {
            get
            {
                // Returns null at the first task, and NextTask returns null at the last, so the
                // card hides that side's badge.
                if (CurrentTaskIndex > 0)
                    return TrialChallenge.Tasks[CurrentTaskIndex - 1];
                
                return null;
            }
        }
        public TrialChallengeTaskData NextTask
        {
            get
            {
                if (CurrentTaskIndex < TrialChallenge.Tasks.Count - 1)
                    return TrialChallenge.Tasks[CurrentTaskIndex + 1];
                
                return null;
            }
        }

        public int TrialRemainingDays { get; private set; }

        public void Set(TrialChallengeData data, int remainingDays)
        {
            // Missing data or a missing task list leaves the previous state in place.
            if (data == null || data.Tasks == null)
            {
                return;
            }

            TrialRemainingDays = remainingDays;

            // The data is stored before the index is set because the index setter clamps against
            // this list's count. If every task is completed, FindIndex gives -1 and the index
            // becomes 0.
            TrialChallenge = data;

            // Do not use CurrentTask prop in these conditions
            // Use TrialChallenge Tasks list directly
            CurrentTaskIndex = TrialChallenge.Tasks.FindIndex(task => !task.IsCompleted);
        }
        
        public void CurrentTaskStart()
        {
            // Nothing happens if no action has been assigned.
            StartTrialTaskAction?.Invoke(CurrentTask);
        }

        public void CurrentTaskDetailOpen()
        {
            OpenTrialTaskDetailAction?.Invoke(trialChallengeManager.GetChallengeDetailUrl(CurrentTask));
        }
    }
}
