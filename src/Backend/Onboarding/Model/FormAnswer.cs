/*
 * Immutable answer option pairing an enum identifier with an icon path and display text.
 * FormQuestion compares answers by AnswerId alone.
 */
using System;

namespace Sydenor.Backend.Onboarding.Model
{
    public class FormAnswer
    {
        /// <summary>
        /// Declared as the base Enum type so one answer class can carry values from any of the
        /// per-question answer enums.
        /// </summary>
        public Enum AnswerId { get; }

        public string IconPath { get; }

        public string Text { get; }

        public FormAnswer(Enum answerId, string iconPath, string text)
        {
            AnswerId = answerId;
            IconPath = iconPath;
            Text = text;
        }
    }
}
