/*
 * Full-screen questionnaire with a background image, a dark overlay, a question counter, skip and
 * back buttons, and a vertical page view holding one question view per question. Awake adds the
 * controller, whose Start passes the questions to Set. Each answer or skip is sent to the
 * controller and then moves to the next page. After the last page the screen marks itself finished
 * and asks the controller to move on. Subclasses choose the question view type.
 */
using System.Collections.Generic;
using AiUnity.Common.Extensions;
using Sydenor.Backend.Onboarding.Model;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.PageView;
using UnityEngine;

namespace Sydenor.UI.Login.Segmentation
{
    public abstract class SegmentationScreenBase : BaseScreen
    {
        private const int Inset = 72;
        private const int ButtonIconSize = 18;

        private const string IconArrowLeft = "Images/Icons/icon-arrow-left";
        private const string IconArrowRight = "Images/Icons/icon-arrow-right";
        private const string BackgroundImagePath = "Images/Backgrounds/background_login";

        private UIRawImage backgroundImage;
        private UIView overlay;
        private UILabel questionNumberLabel;

        protected UIButton skipButton;
        protected UIButton backButton;
        protected UIPageView questionsPageView;

        private SegmentationScreenController controller;

        /// <summary>
        /// Set once the last question is answered or skipped, so later clicks cannot call
        /// GoToTrainerConnection a second time.
        /// </summary>
        private bool questionsFinished;

        protected abstract SegmentationQuestionViewBase CreateQuestionView();

        protected override void Awake()
        {
            base.Awake();

            // The controller's Awake finds this screen with GetComponent, so both must sit on the
            // same object.
            controller = AddComponent<SegmentationScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            backgroundImage = Create<UIRawImage>(transform);
            backgroundImage.name = "backgroundImage";
            backgroundImage.Texture = Resources.Load<Texture>(BackgroundImagePath);

            overlay = Create<UIView>(transform);
            overlay.name = "overlay";
            overlay.BackgroundColor = Colors.Black64;

            questionNumberLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            questionNumberLabel.name = "questionNumberLabel";
            questionNumberLabel.Color = Colors.LightGray;

            skipButton = ButtonFactory.CreateTransparent(transform, I18n.Other.Get("skip").ToUpper(), Resources.Load<Sprite>(IconArrowRight));
            skipButton.name = "skipButton";
            skipButton.IconPosition = IconPosition.Right;
            skipButton.Image.Color = Colors.White60;
            skipButton.Image.Size = new Vector2(ButtonIconSize, ButtonIconSize);
            skipButton.OnClick.AddListener(SkipQuestion);

            questionsPageView = Create<UIPageView>(transform);
            questionsPageView.name = "questionsPageView";
            // Runs on every page change, including ones from the back button, to refresh the
            // counter and the back button.
            questionsPageView.OnCurrentPageChanged.AddListener(_ => PageChanged());
            questionsPageView.Horizontal = false;

            backButton = ButtonFactory.CreateTransparent(transform, string.Empty, Resources.Load<Sprite>(IconArrowLeft), style: ButtonStyle.Round);
            backButton.name = "backButton";
            backButton.Image.Color = Colors.White60;
            backButton.Image.Size = new Vector2(ButtonIconSize, ButtonIconSize);
            // Going back only changes the page, and the controller is not told about it.
            backButton.OnClick.AddListener(questionsPageView.ShowPreviousPage);
        }

        public void Set(List<FormQuestion> questions)
        {
            // With null or no questions nothing is built, PageChanged never runs, and the counter
            // stays empty.
            if (questions.IsNullOrEmpty())
                return;

            foreach (var question in questions)
            {
                var questionView = CreateQuestionView();

                questionView.name = "questionView";
                questionView.Set(question);
                questionView.AnswerSelected += (q, answer) =>
                {
                    // Clicks are ignored while the page view is still moving or after the last
                    // question, so a fast double click cannot record twice or jump two pages.
                    if (questionsPageView.IsStill == false || questionsFinished)
                    {
                        return;
                    }
                    controller.QuestionAnswered(q, answer);
                    NextQuestion();
                };

                questionsPageView.AddPage(questionView);
            }

            // Sets the first counter text, for example "QUESTION 1/3" when there are three
            // questions.
            PageChanged();
        }

        protected virtual void PageChanged()
        {
            questionNumberLabel.Text = $"{I18n.Other.Get("question").ToUpper()} {questionsPageView.CurrentPage + 1}/{questionsPageView.PageCount}";
            // CurrentPage is zero-based, so the back button is hidden on the first page.
            backButton.Hidden = questionsPageView.CurrentPage == 0;

            NeedsLayoutChildren = true;
        }

        private void SkipQuestion()
        {   
            if (questionsPageView.IsStill == false || questionsFinished)
            {
                return;
            }
            // The controller maps this page index to a question by position, so the pages must
            // stay in the same order as the controller's question list.
            controller.QuestionSkipped(questionsPageView.CurrentPage);

            NextQuestion();
        }

        private void NextQuestion()
        {
             // With 3 pages, the last page has index 2 and 2 + 1 < 3 is false, so the
             // questionnaire ends instead of paging.
             if (questionsPageView.CurrentPage + 1 < questionsPageView.PageCount)
                {
                    questionsPageView.ShowNextPage();
                }
                else
                {
                    questionsFinished = true;
                    controller.GoToTrainerConnection();
                }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            UIUtils.SetImageSizeToFill(backgroundImage, Width, Height);
            backgroundImage.Center = Size / 2;

            overlay.Size = Size;
            overlay.Center = Size / 2;

            var questionNumberTextSize = questionNumberLabel.GetTrimmedSize();
            questionNumberLabel.Size = new Vector2(questionNumberTextSize.x, 19);
            questionNumberLabel.Position = new Vector2(Inset, Inset);

            backButton.CenterY = questionNumberLabel.CenterY;
            // The button is placed 16 left of the label, shifted by half of the button width its
            // label does not take.
            backButton.Right = questionNumberLabel.Left - 16 + (backButton.Width - backButton.Label.Width) / 2;

            skipButton.CenterY = questionNumberLabel.CenterY;
            // The skip button is aligned to the right inset in the same way.
            skipButton.Right = Width - Inset + (skipButton.Width - skipButton.Label.Width) / 2;

            questionsPageView.Width = Width;
            // The page view fills everything below the header, starting at 72 + 40 = 112.
            questionsPageView.Height = Height - Inset - 40;
            questionsPageView.Top = Inset + 40;
        }
        
    }
}
