/*
 * A white debug screen with a title bar and one monospaced label that fills the rest, inset 30 px
 * on every side. Its DebugScreenController is added in Awake and sends text through SetText; the
 * screen itself only shows the text it is given.
 */
using PeldaRia.UI;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Device
{
    /// <summary>
    /// Developer screen of one device: its descriptor, hardware data and current samples as text,
    /// refreshed by its DebugScreenController.
    /// </summary>
    public class DebugScreen : BaseScreen
    {
        private DevicesTitleView titleView;
        private UILabel infoLabel;

        public DebugScreenController Controller { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            Controller = AddComponent<DebugScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            CloseOnEscape = true;
            BackgroundColor = Colors.White;

            titleView = UIRect.Create<DevicesTitleView>(transform, nameof(titleView));
            // The title is a fixed literal rather than a localized string.
            titleView.SetTitle("Debug");
            titleView.CloseButtonAction = Close;

            infoLabel = LabelFactory.Create(transform, 16, FontTypeFace.Monospaced);
            infoLabel.name = nameof(infoLabel);
            infoLabel.Color = Colors.Black;
            infoLabel.Alignment = TextAnchor.UpperLeft;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            titleView.Width = Width;
            // The 60 px removed is the 30 px inset on both sides: a 1280x720 screen with a 60 px
            // title gives a 1220x600 label.
            infoLabel.Size = new Vector2(Width - 60, Height - titleView.Height - 60);
            infoLabel.Left = 30;
            infoLabel.Top = titleView.Height + 30;
        }

        public void SetText(string text)
        {
            infoLabel.Text = text;
        }
    }
}
