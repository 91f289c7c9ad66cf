/*
 * Desktop variant of the questionnaire screen. It uses desktop question views and a UINavigation
 * graph that is rebuilt on each page change. The graph links the skip button, the back button when
 * shown, and the current page's answer buttons.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.Common.Navigation;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Login.Segmentation
{
    public class SegmentationScreenDesktop : SegmentationScreenBase
    {
        private UINavigation navigation;

        protected override SegmentationQuestionViewBase CreateQuestionView()
        {
            return Create<SegmentationQuestionViewDesktop>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            navigation = AddComponent<UINavigation>();
            navigation.UseScrollViewHack = false;
        }

        protected override void PageChanged()
        {
            base.PageChanged();

            UpdateNavigation();
        }

        private List<Button> GetAnswerButtons(int questionId)
        {
            if (questionsPageView.PageCount == 0)
                return null;

            // Despite its name, questionId is a page index, since the only caller passes
            // CurrentPage.
            return (questionsPageView.GetPage(questionId) as SegmentationQuestionViewDesktop).AnswerButtons.Select((b) => b.ButtonComponent).ToList();
        }

        private void UpdateNavigation()
        {
            navigation.enabled = true;

            navigation.Clear();
            navigation.Deselect();
            
            var skip = navigation.Add(skipButton.ButtonComponent);
            // While hidden on the first page, the back button is left out of the graph.
            var back = backButton.Hidden ? null : navigation.Add(backButton.ButtonComponent);
            var buttons = new List<Node>();

            GetAnswerButtons(questionsPageView.CurrentPage).ForEach((b) => buttons.Add(navigation.Add(b)));

            // Focus starts on the first answer, or on skip if there are none.
            navigation.Default = buttons.FirstOrDefault() ?? skip;

            skip
                .Down(buttons.FirstOrDefault())
                .Up(buttons.LastOrDefault())
                .Left(back);
            back?
                .Right(skip)
                .Down(buttons.FirstOrDefault());

            // Answers link up and down in a ring through skip; with two answers, moving down goes
            // skip, A1, A2, then skip again.
            for (var buttonIndex = 0; buttonIndex < buttons.Count; buttonIndex++)
            {
                var aboveButton = buttonIndex == 0 ? skip : buttons[buttonIndex - 1];
                var belowButton = buttonIndex + 1 < buttons.Count ? buttons[buttonIndex + 1] : skip;
                buttons[buttonIndex]
                    .Up(aboveButton)
                    .Down(belowButton);
            }

            navigation.UpdateTopology();
        }
    }
}
