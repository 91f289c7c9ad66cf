/*
 * Arranges dashboard challenge cards in a horizontal row that sizes itself to its children, and
 * keeps the cards in step with the data. UpdateView reuses existing children by position, creates
 * cards for extra entries and destroys surplus children. When the trial challenge is active it
 * sits at child 0 and UpdateTrialChallengeView handles it. A single waiting indicator is shared
 * and moved onto whichever card is busy, and each layout pass makes every card lay itself out
 * again.
 */
using System.Collections.Generic;
using Sydenor.Backend.Challenge;
using Sydenor.UI.Common;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard.Challenge
{
    public class ChallengesViewMobile : ChallengesViewBase
    {
        protected override void Initialize()
        {
            base.Initialize();

            // Children keep their own sizes (cards are given 447 by 249) with 40 units between
            // them. The fitter then sizes this view to fit the row.
            var spacing = AddComponent<HorizontalLayoutGroup>();
            spacing.spacing = 40;

            spacing.childControlWidth = false;
            spacing.childControlHeight = false;
            spacing.childForceExpandWidth = false;
            spacing.childForceExpandHeight = false;

            var size = AddComponent<ContentSizeFitter>();
            size.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            size.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        }

        // -------------------- Common --------------------

        public override void SetWaitingIndicator(bool waiting, int challengeId)
        {
            // An unknown id is ignored, so no indicator is created for it.
            var challengeView = GetChallengeView(challengeId);
            if (challengeView == null)
                return;

            // A single indicator is reused. It is created only when it has never existed or has
            // been destroyed.
            if (waitingIndicator == null || waitingIndicator.IsDestroyed())
                waitingIndicator = Create<UIWaitingIndicatorView>(transform);

            waitingIndicator.SetTarget(challengeView);

            if (waiting)
                waitingIndicator.Show();
            else
                waitingIndicator.Hide();
        }

        /// <summary>
        /// This can return the trial challenge view, because that view is a ChallengeView placed at
        /// child 0.
        /// </summary>
        public ChallengeView GetFirstChallengeView()
        {
            if (transform.childCount == 0)
                return null;

            var child = transform.GetChild(0);
            return child.GetComponent<ChallengeView>();
        }

        private ChallengeView GetChallengeView(int challengeId)
        {
            // Scans the direct children in order and returns the first one whose ChallengeId
            // matches.
            for (var i = 0; i < transform.childCount; i++)
            {
                var challengeView = transform.GetChild(i).GetComponent<ChallengeView>();
                if (challengeView != null && challengeView.ChallengeId == challengeId)
                    return challengeView;
            }

            return null;
        }

        public override void UpdateView(IEnumerable<ChallengeData> challenges, Backend.TrialChallenge.Model.TrialChallengeData trialChallenge = null)
        {
            var data = new List<ChallengeData>(challenges);
            var index = 0;

            // The trial entry is inserted at index 0 so that data positions match child positions.
            // The index then starts at 1, so the loop below leaves the trial view to
            // UpdateTrialChallengeView.
            if (Controller.ShouldDisplayTrialChallenge &&
                !Controller.TrialChallengesCompleted)
            {
                data.Insert(0, trialChallenge);
                UpdateTrialChallengeView(trialChallenge);
                index++;
            }

            // Example: a first call with an active trial and two challenges gives data [trial, c1,
            // c2]. The trial view becomes child 0, then i = 1 and i = 2 exceed the child count, so
            // two new cards are created.
            for (var i = index; i < data.Count; i++)
            {
                var challenge = data[i];
                // A child that already exists at this position is updated in place instead of
                // being recreated.
                if (i < transform.childCount)
                {
                    // update
                    transform.GetChild(i).GetComponent<ChallengeView>().UpdateView(challenge);
                    continue;
                }

                var view = Create<ChallengeView>(transform);
                view.Size = new Vector2(447f, 249f);
                view.SetCornerRadius(16);
                view.UpdateView(challenge);
                view.RegisterButtonClicked = Controller.RegisterToChallenge;
                view.OpenDetailButtonClicked = Controller.OpenChallengeDetail;
            }

            // Every child past the last data entry is removed; with 4 children and 2 entries,
            // children 2 and 3 go.
            var destroy = new List<GameObject>();
            for (var i = data.Count; i < transform.childCount; i++)
                destroy.Add(transform.GetChild(i).gameObject);

            foreach (var o in destroy)
                Destroy(o);

            // A relayout is requested once the set of children has changed, and then listeners are
            // told that the data changed.
            NeedsLayoutChildren = true;

            DataChanged?.Invoke();
        }

        public override void UpdateTrialChallengeView(Backend.TrialChallenge.Model.TrialChallengeData trialChallenge)
        {
            if (!Controller.ShouldDisplayTrialChallenge)
                return;

            TrialChallengeView trialChallengeView;
            // A new trial view is created only when the row is empty, so it lands at child 0.
            // Otherwise child 0 is expected to already be the trial view.
            if (transform.childCount == 0 &&
                !Controller.TrialChallengesCompleted)
            {
                // create
                trialChallengeView = CreateTrialChallengeView();
            }
            else
            {
                var child = transform.GetChild(0);
                trialChallengeView = child.GetComponent<TrialChallengeView>();
                // If child 0 is a regular challenge card, nothing is changed.
                if (trialChallengeView == null)
                    return;

                // A completed trial keeps its view, but the view is hidden.
                if (Controller.TrialChallengesCompleted)
                {
                    trialChallengeView.Hidden = true;
                    return;
                }
            }

            SetTrialChallengeView(trialChallengeView, trialChallenge);
        }

        private TrialChallengeView CreateTrialChallengeView()
        {
            // The controller of the new view is wired to this view's start and detail handlers.
            // The view gets the same size and corner radius as the regular cards.
            var view = Create<TrialChallengeView, TrialChallengeViewController>(transform);

            view.Controller.StartTrialTaskAction = StartTrialChallenge;
            view.Controller.OpenTrialTaskDetailAction = DetailTrialChallenge;
            view.Size = new Vector2(447f, 249f);
            view.SetCornerRadius(16);

            return view;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Force relayout of all child challenge views to keep size fitter ratio.
            var views = transform.GetComponentsInChildren<ChallengeView>();
            foreach (var view in views)
                view.NeedsLayoutChildren = true;
        }
    }
}
