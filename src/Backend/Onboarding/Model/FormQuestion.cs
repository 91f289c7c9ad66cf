/*
 * Immutable question definition holding display text, its segmentation question id and the list of
 * answers it allows. IsValidAnswer checks an answer against that list.
 */
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Onboarding.Model
{
    public class FormQuestion
    {
        public string Text { get; }

        public IReadOnlyList<FormAnswer> Answers { get; }

        public SegmentationQuestionType QuestionId { get; }

        public FormQuestion(string text, SegmentationQuestionType questionId, IReadOnlyList<FormAnswer> answers)
        {
            Text = text;
            Answers = answers;
            QuestionId = questionId;
        }

        public bool IsValidAnswer(FormAnswer answer)
        {
            // The result is false when Answers is null or empty, or when no non-null entry has an
            // AnswerId equal to the given answer's, compared by boxed enum equality.
            return Answers?.FirstOrDefault(a => a != null && a.AnswerId.Equals(answer.AnswerId)) != null;
        }
    }
}
