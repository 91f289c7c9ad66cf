/*
 * Abstract base for challenge list views. In Awake it attaches a ChallengesViewController, and it
 * declares the update, waiting and trial-page methods that a concrete view implements. The
 * controller finds this view through GetComponent and wires DetailTrialChallenge.
 * ChallengesViewDesktop invokes DataChanged at the end of each UpdateView.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.TrialChallenge.Model;
using Sydenor.UI.Common;
using PeldaRia.UI;

namespace Sydenor.UI.Dashboard.Challenge
{
    public abstract class ChallengesViewBase : UIView
    {
        public ChallengesViewController Controller { get; private set; }

        public Action DataChanged;

        public Action<TrialChallengeTaskData> StartTrialChallenge;

        public Action<string> DetailTrialChallenge;

        public abstract void UpdateView(IEnumerable<ChallengeData> challenges, TrialChallengeData trialChallenge = null);

        public abstract void SetWaitingIndicator(bool waiting, int challengeId);

        public abstract void UpdateTrialChallengeView(TrialChallengeData trialChallenge);

        protected override void Awake()
        {
            base.Awake();
            // The controller lives on the same GameObject, and its own Awake looks up this view
            // with GetComponent.
            Controller = AddComponent<ChallengesViewController>();
        }

        protected UIWaitingIndicatorView waitingIndicator;

        protected void SetTrialChallengeView(TrialChallengeView view, TrialChallengeData trialChallenge)
        {
            // The controller state, including the remaining trial days, is set before UpdateView
            // renders the trial page.
            view.Controller.Set(trialChallenge, Controller.RemainingTrialDays);
            view.UpdateView(trialChallenge);
        }
    }
}
