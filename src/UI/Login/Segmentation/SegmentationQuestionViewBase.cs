/*
 * Shows one question as a label with one answer button per answer stacked below it, and reports
 * clicks through AnswerSelected. Subclasses supply the button type through CreateAnswerButton.
 * Initialize creates the label, Set fills in the text and buttons and flags a relayout, and
 * LayoutChildren then places everything.
 */
using System;
using System.Collections.Generic;
using AiUnity.Common.Extensions;
using Sydenor.Backend.Onboarding.Model;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Login.Segmentation
{
    public abstract class SegmentationQuestionViewBase : UIRect
    {
        /// <summary>
        /// Applied on both sides, so the label and buttons are Width minus 144 wide.
        /// </summary>
        private const int SideInset = 72;

        public Action<FormQuestion, FormAnswer> AnswerSelected { get; set; }
        /// <summary>
        /// Set appends to this list and never clears it, so each call adds another set of buttons.
        /// </summary>
        public List<AnswerButtonBase> AnswerButtons { get; } = new List<AnswerButtonBase>();

        private UILabel questionLabel;

        protected abstract AnswerButtonBase CreateAnswerButton(Transform parent);

        protected override void Initialize()
        {
            base.Initialize();

            questionLabel = LabelFactory.Create(transform, 40, Fonts.WorkSansBlack);
            questionLabel.name = "questionLabel";
            questionLabel.Color = Colors.White;
            questionLabel.Alignment = TextAnchor.MiddleLeft;
            questionLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            questionLabel.EnableAutoSizing = true;
            questionLabel.FontSizeMax = 40;
        }

        public void Set(FormQuestion question)
        {
            questionLabel.Text = question.Text;

            foreach (var questionAnswer in question.Answers)
            {
                var button = CreateAnswerButton(transform);
                button.Set(questionAnswer.IconPath, questionAnswer.Text);
                AnswerButtons.Add(button);
                // Each listener captures its own question and answer, so a click reports exactly
                // that pair.
                RegisterAnswerButtonAction(button, question, questionAnswer);
            }

            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // For example, with a Width of 800 the label is 656 by 96 and starts 72 from the left.
            questionLabel.Size = new Vector2(Width - SideInset * 2, 96);
            questionLabel.Left = SideInset;

            // The first button sits 56 below the label, and each later one 16 below the bottom of
            // the one before.
            var buttonTop = questionLabel.Bottom + 56;
            foreach (var answerButton in AnswerButtons)
            {   
                answerButton.Width = Width - SideInset * 2;
                answerButton.Top = buttonTop;
                answerButton.CenterX = Width / 2;
                buttonTop = answerButton.Bottom + 16;
            }
        }
        private void RegisterAnswerButtonAction(UIButton button, FormQuestion question, FormAnswer answer)
        {
            // A click before anyone subscribes to AnswerSelected does nothing.
            button.OnClick.AddListener(() => { AnswerSelected?.Invoke(question, answer); });
        }
    }

    /// <summary>
    /// Desktop variant that fills the view with desktop answer buttons.
    /// </summary>
    public class SegmentationQuestionViewDesktop : SegmentationQuestionViewBase
    {
        protected override AnswerButtonBase CreateAnswerButton(Transform parent)
        {
            return Create<AnswerButtonDesktop>(parent);
        }
    }

    /// <summary>
    /// Mobile variant that fills the view with mobile answer buttons.
    /// </summary>
    public class SegmentationQuestionViewMobile : SegmentationQuestionViewBase
    {
        protected override AnswerButtonBase CreateAnswerButton(Transform parent)
        {
            return Create<AnswerButtonMobile>(parent);
        }
    }
}
