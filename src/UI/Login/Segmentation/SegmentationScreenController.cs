/*
 * Runs the segmentation questionnaire. Start builds three fixed, localized questions, hands them
 * to the screen, and asks the onboarding manager for an answers form. The screen then calls
 * QuestionAnswered or QuestionSkipped for each question and GoToTrainerConnection after the last
 * one. That final call sends the form and replaces the screen with the autoscan check screen.
 * Awake must run before Start, since Start relies on the screen and manager it fetches.
 */
using System.Collections.Generic;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using Sydenor.Backend.Onboarding;
using Sydenor.Backend.Onboarding.Model;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Device;
using PeldaRia.Logging;
using PeldaRia.UI;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Login.Segmentation
{
    public class SegmentationScreenController : ScreenController
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();
        /// <summary>
        /// Debug lines are written only when both the logger's debug level and the config debug
        /// flag are on.
        /// </summary>
        private static bool IsDebugEnabled => log.IsDebugEnabled && MPCommon.Config.Debug;

        /// <summary>
        /// Kept so QuestionSkipped can turn a page index back into a question.
        /// </summary>
        private List<FormQuestion> questions;
        private BasicSegmentationAnswersFormV1 answersForm;

        private SegmentationScreenBase screen;
        private IOnboardingManger onBoardingManger;

        protected override void Awake()
        {
            base.Awake();

            screen = GetComponent<SegmentationScreenBase>();
            onBoardingManger = IoC.Get<IOnboardingManger>();
        }

        protected override void Start()
        {
            base.Start();

            // The list order sets the page order, and QuestionSkipped depends on it by index.
            questions = new List<FormQuestion>
            {
                new FormQuestion
                (
                    I18n.Other.Get("segmentationQuestion1"),
                    SegmentationQuestionType.Sport,
                    new List<FormAnswer>
                    {
                        new FormAnswer(SportAnswerType.Cycling, "Images/Icons/icon-cyclist", I18n.Other.Get("segmentationQuestion1Answer1")),
                        new FormAnswer(SportAnswerType.CyclingAndRunning, "Images/Icons/icon-multisport", I18n.Other.Get("segmentationQuestion1Answer2"))
                    }
                ),
                new FormQuestion
                (
                    I18n.Other.Get("segmentationQuestion2"),
                    SegmentationQuestionType.TimeSpentPerWeek,
                    new List<FormAnswer>
                    {
                        new FormAnswer(TimeSpentPerWeekAnswerType.LessThen3Hours, "Images/Icons/icon-time1", I18n.Other.Get("segmentationQuestion2Answer1")),
                        new FormAnswer(TimeSpentPerWeekAnswerType.UpTo5Hours, "Images/Icons/icon-time2", I18n.Other.Get("segmentationQuestion2Answer2")),
                        new FormAnswer(TimeSpentPerWeekAnswerType.UpTo10Hours, "Images/Icons/icon-time3", I18n.Other.Get("segmentationQuestion2Answer3")),
                        new FormAnswer(TimeSpentPerWeekAnswerType.MoreThen10Hours, "Images/Icons/icon-stopwatch", I18n.Other.Get("segmentationQuestion2Answer4"))
                    }
                ),
                new FormQuestion
                (
                    I18n.Other.Get("segmentationQuestion3"),
                    SegmentationQuestionType.ExpectedValue,
                    new List<FormAnswer>
                    {
                        new FormAnswer(ExpectedValueAnswerType.Fitness, "Images/Icons/icon-fitness", I18n.Other.Get("segmentationQuestion3Answer1")),
                        new FormAnswer(ExpectedValueAnswerType.Races, "Images/Icons/icon-race", I18n.Other.Get("segmentationQuestion3Answer2")),
                        new FormAnswer(ExpectedValueAnswerType.RouteScenery, "Images/Icons/icon-scenery", I18n.Other.Get("segmentationQuestion3Answer3")),
                        new FormAnswer(ExpectedValueAnswerType.Motivation, "Images/Icons/icon-motivation", I18n.Other.Get("segmentationQuestion3Answer4"))
                    }
                )
            };

            // Set only builds the pages, and answers arrive later through clicks, so the form
            // created next already exists when QuestionAnswered first runs.
            screen.Set(questions);

            answersForm = onBoardingManger.CreateSegmentationFormV1();
        }

        public void QuestionAnswered(FormQuestion question, FormAnswer answer)
        {
            if(IsDebugEnabled)
                log.Debug($"Question {question.QuestionId}, response {answer.AnswerId}");
            
            answersForm.SetAnswer(question, answer);
        }

        public void GoToTrainerConnection()
        {
            // The answers are sent before this screen closes.
            onBoardingManger.SendSegmentationAnswers(answersForm);
            
            if(IsDebugEnabled)
                log.Debug("Final question answered, go to next screen");

            screen.Close();

            var autoScanCheckScreen = UIScreen.CreateScreen<
                AutoscanCheckScreenBase,
                AutoscanCheckScreenDesktop,
                AutoscanCheckScreenMobile,
                AutoscanCheckScreenDesktop>();
            ScreensController.Push(autoScanCheckScreen);
        }

        public void QuestionSkipped(int questionIndex)
        {
            // A page index outside the list makes the List indexer throw
            // ArgumentOutOfRangeException.
            answersForm.SkipQuestion(questions[questionIndex].QuestionId);
            if(IsDebugEnabled)
                log.Debug($"Question {questionIndex} skipped");
        }
    }
}
