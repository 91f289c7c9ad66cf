/*
 * Holds an ordered list of tutorial steps and walks through it. NextStep takes the next step and
 * skips it if the check fails; the check fails only for a challenges view that has no challenges.
 * A step that passes goes to the view's FocusChanged, and then TutorialStepAction fires. Once
 * every step is used, NextStep fires TutorialCompletedAction. Skipping fires the same completion
 * action.
 */
using System;
using System.Collections.Generic;
using Sydenor.UI.Dashboard.Challenge;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Dashboard.Tutorial
{
    public class TutorialViewController : ViewController
    {
        public int Steps => tutorial.Count;
        public int CurrentStep { get; private set; }
        public Action TutorialCompletedAction { get; set; }
        public Action TutorialStepAction { get; set; }

        private readonly List<TutorialStep> tutorial = new List<TutorialStep>();

        private TutorialViewBase view;

        protected override void Awake()
        {
            base.Awake();
            view = GetComponent<TutorialViewBase>();
        }

        public void AddTutorialStep(TutorialStep step)
        {
            tutorial.Add(step);
        }

        public void NextStep()
        {
            // With 3 steps, the fourth call finds CurrentStep at 3 and completes the tutorial
            // instead of indexing.
            if (CurrentStep > tutorial.Count - 1)
            {
                TutorialCompletedAction?.Invoke();
                return;
            }

            var step = tutorial[CurrentStep];
            // The step is used up before the check, so a skipped step still moves the index
            // forward.
            CurrentStep++;
            
            if (CheckTutorialStep(step))
            {
                view.FocusChanged(step);
                TutorialStepAction?.Invoke();
            }
            else
            {
                // Each recursive call uses up one step, so the recursion ends at the next valid
                // step or at completion.
                NextStep();
            }
        }

        private bool CheckTutorialStep(TutorialStep step)
        {
            // step.View runs the step's lookup function here. Every other view type passes.
            if (step.View is ChallengesViewBase challengesViewBase)
            {
                return challengesViewBase.Controller.HasChallenges;
            }

            return true;
        }

        public void SkipTutorial()
        {
            TutorialCompletedAction?.Invoke();
        }
    }
}
