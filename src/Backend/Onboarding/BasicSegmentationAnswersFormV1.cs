/*
 * Collects answers to three segmentation questions (sport, time spent per week, expected value)
 * into one mutable data model. SetAnswer and SkipQuestion both route by question id to a private
 * setter, and each setter stores the enum value's description string. GetData hands out the model
 * so it can be serialized. A question that is never answered or skipped keeps a null string. Any
 * question id outside the three throws ArgumentOutOfRangeException.
 */
using System;
using AiUnity.NLog.Core;
using Sydenor.Backend.Onboarding.Model;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Onboarding
{
    public class BasicSegmentationAnswersFormV1 : ISegmentationAnswersForm
    {
        /// <summary>
        /// This single instance is the one GetData returns, so every later setter call changes an
        /// object the caller already holds.
        /// </summary>
        private readonly SegmentationFormModelV1Data model;

        private static readonly NLogger log = SydenorLogger.GetLogger();
        /// <summary>
        /// Debug lines are written only when the logger's debug level and the global Debug config
        /// flag are both on.
        /// </summary>
        private static bool IsDebugEnabled => log.IsDebugEnabled && MPCommon.Config.Debug;

        public int Version => 1;

        public BasicSegmentationAnswersFormV1()
        {
            model = new SegmentationFormModelV1Data();
        }

        /// <summary>
        /// Skipping does not leave the field null. It stores the description of the matching None
        /// value, which lets a skipped question be told apart from one never reached.
        /// </summary>
        public void SkipQuestion(SegmentationQuestionType questionId)
        {
            if (IsDebugEnabled)
            {
                log.Debug($"Skipped question: {questionId}");
            }

            switch (questionId)
            {
                case SegmentationQuestionType.Sport:
                    SetSportAnswer(SportAnswerType.None);
                    break;
                case SegmentationQuestionType.TimeSpentPerWeek:
                    SetTimeSpentPerWeekAnswer(TimeSpentPerWeekAnswerType.None);
                    break;
                case SegmentationQuestionType.ExpectedValue:
                    SetExpectedValueAnswer(ExpectedValueAnswerType.None);
                    break;
                default:
                    throw new ArgumentOutOfRangeException($"Not supported type of {questionId}");
            }
        }

        /// <summary>
        /// Checks run in order: a null question throws, then an answer that the question does not
        /// list throws, and only then is the answer converted and stored.
        /// </summary>
        public void SetAnswer(FormQuestion question, FormAnswer answer)
        {
            if (question == null)
            {
                throw new ArgumentNullException(nameof(question), "question can not be null");
            }

            // IsValidAnswer matches on AnswerId equality, so an answer is accepted only if the
            // question lists one with the same enum type and value.
            if (!question.IsValidAnswer(answer))
            {
                throw new ArgumentOutOfRangeException($"The answer {answer.AnswerId} isn not supported by question {question.QuestionId}");
            }

            // The switch uses the question's own id, not the answer's enum type. An answer whose
            // enum type does not fit the chosen setter falls back to that setter's None value
            // through ConvertToAnswerType.
            switch (question.QuestionId)
            {
                case SegmentationQuestionType.Sport:
                    SetSportAnswer(ConvertToAnswerType(answer, SportAnswerType.None));
                    break;
                case SegmentationQuestionType.TimeSpentPerWeek:
                    SetTimeSpentPerWeekAnswer(ConvertToAnswerType(answer, TimeSpentPerWeekAnswerType.None));
                    break;
                case SegmentationQuestionType.ExpectedValue:
                    SetExpectedValueAnswer(ConvertToAnswerType(answer, ExpectedValueAnswerType.None));
                    break;
                default:
                    throw new ArgumentOutOfRangeException($"Not supported type of {question.QuestionId}");
            }
        }

        /// <summary>
        /// Returns the live model rather than a snapshot, so serializing it later picks up any
        /// answers set in between.
        /// </summary>
        public object GetData()
        {
            return model;
        }

        internal static T ConvertToAnswerType<T>(FormAnswer answer, T defaultValue) where T : struct, Enum
        {
            // The default is returned when AnswerId is not of type T, for example a
            // TimeSpentPerWeek value passed for T = SportAnswerType, and also when
            // EnumUtils<T>.TryConvert reports failure.
            return  answer.AnswerId is T badge ? EnumUtils<T>.TryConvert(badge, out var newBadge) ? newBadge : defaultValue : defaultValue;
        }

        private void SetSportAnswer(SportAnswerType answerId)
        {
            // The stored value is the enum's description text, not its numeric value or name, so
            // the serialized form carries those strings.
            model.Sport = EnumUtils<SportAnswerType>.GetDescriptionFromEnumValue(answerId);
            if (IsDebugEnabled)
            {
                log.Debug($"Append new answer: {model.Sport} for question: {SegmentationQuestionType.Sport}");
            }
        }

        private void SetTimeSpentPerWeekAnswer(TimeSpentPerWeekAnswerType answerId)
        {
            model.TimeSpentPerWeek = EnumUtils<TimeSpentPerWeekAnswerType>.GetDescriptionFromEnumValue(answerId);
            if (IsDebugEnabled)
            {
                log.Debug($"Append new answer: {model.TimeSpentPerWeek} for question: {SegmentationQuestionType.TimeSpentPerWeek}");
            }
        }

        private void SetExpectedValueAnswer(ExpectedValueAnswerType answerId)
        {
            model.ExpectedValue = EnumUtils<ExpectedValueAnswerType>.GetDescriptionFromEnumValue(answerId);
            if (IsDebugEnabled)
            {
                log.Debug($"Append new answer: {model.ExpectedValue} for question: {SegmentationQuestionType.ExpectedValue}");
            }
        }
    }
}
