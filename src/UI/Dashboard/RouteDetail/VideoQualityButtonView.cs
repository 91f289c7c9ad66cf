/*
 * A large round white button with two centred lines of text (an abbreviation and a quality name)
 * and a grey caption below it. The view is fixed at 90 by 145 units. A click invokes
 * ButtonClickAction as it stands at the time of the click. Each text setter except SetButtonLabel
 * calls TrimSize so the label fits its new text.
 */
using System;
using PeldaRia.UI;
using Sydenor.UI.Factories;

namespace Sydenor.UI.Dashboard.RouteDetail
{
    public class VideoQualityButtonView : UIView
    {
        /// <summary>
        /// Vertical gap between the bottom of the button and the top of the caption.
        /// </summary>
        private const int LabelOffset = 15;
        
        public Action ButtonClickAction { get; set; } 
        public UIButton Button { get; private set; }

        private UILabel label;
        private UILabel AbbreviationLabel;
        private UILabel quality;

        protected override void Initialize()
        {
            base.Initialize();

            Button = ButtonFactory.CreateWhite(transform, size: ButtonSize.Large, style: ButtonStyle.Round);
            // The lambda reads ButtonClickAction at click time, so the action can be set or
            // replaced after Initialize.
            Button.OnClick.AddListener(() => ButtonClickAction?.Invoke());
            
            label = LabelFactory.Create(transform);
            label.name = "label";
            label.Color = Colors.LightGray;
            label.Alignment = UnityEngine.TextAnchor.UpperCenter;
            
            // The abbreviation and quality labels are children of the button, so they move with
            // it. The caption is a child of this view.
            AbbreviationLabel = LabelFactory.Create(Button.transform);
            AbbreviationLabel.name = "AbbreviationLabel";
            AbbreviationLabel.Color = Colors.Black;
            AbbreviationLabel.Alignment = UnityEngine.TextAnchor.UpperCenter;
            AbbreviationLabel.FontSize = 30;

            quality = LabelFactory.Create(Button.transform);
            quality.name = "quality";
            quality.Color = Colors.Black;
            quality.Alignment = UnityEngine.TextAnchor.UpperCenter;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The size is reset on every layout pass, so a size set from outside does not last.
            Size = new UnityEngine.Vector2(90, 145);

            Button.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);

            label.Width = Button.Width;
            // The caption fills the height left under the button. For example, an 80-unit button
            // leaves 145 - 80 - 15 = 50.
            label.Height = Height - Button.Height - LabelOffset;
            var position = label.Position;
            // The caption starts 15 units below the button and lines up with the button's left
            // edge.
            position.y = Button.Position.y + Button.Height + LabelOffset;
            position.x = Button.Position.x;
            label.Position = position;

            AbbreviationLabel.Width = Button.Width;
            quality.Width = Button.Width;
            AbbreviationLabel.Layout(0.5f, 0.65f, 0.5f, 1f, 0, 0, 0, 0);
            quality.Layout(0.5f, 0.60f, 0.5f, 0, 0, 0, 0, 0);
        }

        public void SetButtonIcon(UnityEngine.Sprite icon)
        {
            Button.Image.Color = Colors.Black;
            Button.Icon = icon;
            // The icon is tinted black and drawn at half its native size.
            Button.Image.Size = Button.Image.NativeSize / 2;
        }

        public string Abbreviation
        {
            get => AbbreviationLabel.Text;
            set
            {
                AbbreviationLabel.Text = value;
                // TrimSize after every change lets the label resize to its new text before the
                // next layout.
                AbbreviationLabel.TrimSize();
            }
        }

        public float AbbreviationFontSize
        {
            get => AbbreviationLabel.FontSize;
            set
            {
                AbbreviationLabel.FontSize = value;
                AbbreviationLabel.TrimSize();
            }
        }

        public void SetQuality(string name)
        {
            quality.Text = name;
            quality.TrimSize();
        } 
        
        public void SetButtonLabel(string label)
        {
            // The caption is not trimmed. It keeps the width and height set in LayoutChildren.
            this.label.Text = label;
        }
    }
}
