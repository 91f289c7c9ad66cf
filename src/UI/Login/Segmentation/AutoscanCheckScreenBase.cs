/*
 * Shows the pre-scan checklist screen: a header, a subtitle, three numbered requirement cards, and
 * buttons to start an automatic scan, connect manually or close. Awake attaches the screen's
 * controller, and Initialize builds the views and binds button clicks to controller methods.
 * SetState enables or disables the checklist as the adapter state changes. LayoutChildren stacks
 * the texts and cards down the left side using subclass-supplied spacing. It pins the two action
 * buttons to the bottom corners and the close button to the top right.
 */
using NotNull = JetBrains.Annotations.NotNullAttribute;
using Sydenor.UI.RemoteAnalytics;
using Sydenor.UI.Login.SignUp;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Login.Segmentation
{
    public abstract class AutoscanCheckScreenBase : BaseSignUpScreen
    {
        /// <summary>
        /// Inset is the margin on all four screen edges and also the left edge of the text and card
        /// column.
        /// </summary>
        const int Inset = 72;

        const string CloseImagePath = "Images/Common/close-segmentation";
        const string CheckImagePath = "Images/Common/check-circle";

        UILabel connectTrainerHeader;
        UILabel connectTrainerCheckLabel;
        AutoscanCheckCardBase requirementCard1;
        AutoscanCheckCardBase requirementCard2;
        AutoscanCheckCardBase requirementCard3;
        protected UIButton StartScanButton;
        protected UIButton ConnectManuallyButton;
        UILabel connectManuallyHint;
        protected UIButton CloseButton;

        protected AutoscanCheckScreenController controller;

        protected abstract int HeaderFontSize();
        protected abstract int SubtitleFontSize();
        [NotNull] protected abstract AutoscanCheckCardBase CreateCheckCard(string name);
        /// <summary>
        /// The returned array needs at least three entries, since LayoutChildren reads indexes 0, 1
        /// and 2; a shorter array throws IndexOutOfRangeException there.
        /// </summary>
        [NotNull] protected abstract int[] GetLayoutVerticalSpaces(); // gets vertical spacing: 0 = subtitle after header, 1 = header after logo and between requirement cards, 2 = requirement card 1 after subtitle

        protected override void Awake()
        {
            base.Awake();
            // Initialize binds this controller's StartAutoscan and StartManualConnection as click
            // listeners, so the controller must be in place before Initialize runs.
            controller = this.AddComponent<AutoscanCheckScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // overlay
            OverlayView.BackgroundColor = Colors.RealBlack72;

            // close button
            CloseButton = Factories.ButtonFactory.Create(base.transform, style: Factories.ButtonStyle.Round);
            CloseButton.name = nameof(CloseButton);
            CloseButton.Size = new Vector2(48, 48);
            CloseButton.Image.Size = new Vector2(19, 19);
            CloseButton.Icon = Resources.Load<Sprite>(CloseImagePath);
            CloseButton.BackgroundColor = Colors.Clear;
            CloseButton.OnClick.AddListener(Close);
            // Each button's analytics helper is initialised with an event name and an identifier
            // for this screen's button.
            CloseButton.GetAnalytics().Init("ConnectTrainer_ExitScreen", "AutoscanCheckScreen_CloseButton");

            // texts
            connectTrainerHeader = Factories.LabelFactory.Create(base.transform, I18n.Other.Get("autoscanCheckTitle"), fontSize: HeaderFontSize(), font: Fonts.WorkSansBlack);
            connectTrainerHeader.name = nameof(connectTrainerHeader);
            connectTrainerHeader.Color = Colors.White;
            connectTrainerHeader.Size = new Vector2(600, 48);
            connectTrainerHeader.Alignment = TextAnchor.MiddleLeft;

            connectTrainerCheckLabel = Factories.LabelFactory.Create(base.transform, I18n.Other.Get("autoscanCheckSubTitle"), fontSize: SubtitleFontSize(), font: Fonts.WorkSansBlack);
            connectTrainerCheckLabel.name = nameof(connectTrainerCheckLabel);
            connectTrainerCheckLabel.Color = Colors.White;
            connectTrainerCheckLabel.Size = new Vector2(1000, 32);
            connectTrainerCheckLabel.Alignment = TextAnchor.MiddleLeft;

            // requirement cards
            requirementCard1 = CreateCheckCard("requirementCard1");
            // Only the first card gets a right icon, the check image tinted green; cards 2 and 3
            // pass null, which hides their right icon. The badge texts are the digits 1 to 3.
            requirementCard1.Set(1.ToString(), CheckImagePath, I18n.Other.Get("autoscanCheckTurnOnAdapterLabel"));
            requirementCard1.IconRight.Color = Colors.Green;

            requirementCard2 = CreateCheckCard("requirementCard2");
            requirementCard2.Set(2.ToString(), null, I18n.Other.Get("autoscanCheckTurnOnTrainerLabel"));

            requirementCard3 = CreateCheckCard("requirementCard3");
            requirementCard3.Set(3.ToString(), null, I18n.Other.Get("autoscanCheckPedalTrainerLabel"));

            // buttons
            StartScanButton = Factories.ButtonFactory.CreateGreen(base.transform, I18n.Other.Get("autoscanCheckStartScanButton"));
            StartScanButton.name = nameof(StartScanButton);
            StartScanButton.OnClick.AddListener(controller.StartAutoscan);
            StartScanButton.GetAnalytics().Init("ConnectTrainer_StartLookingForTrainer", "AutoscanCheckScreen_StartScanButton");

            ConnectManuallyButton = Factories.ButtonFactory.CreateWithBorder(base.transform, I18n.Other.Get("autoscanCheckManualScanButton"), Colors.White8, Colors.White80, Colors.White80);
            ConnectManuallyButton.name = nameof(ConnectManuallyButton);
            ConnectManuallyButton.OnClick.AddListener(controller.StartManualConnection);
            ConnectManuallyButton.GetAnalytics().Init("ConnectTrainer_ConnectTrainerManually", "AutoscanCheckScreen_ConnectManuallyButton");

            connectManuallyHint = Factories.LabelFactory.Create(base.transform, I18n.Other.Get("autoscanCheckManualScanLabel"), fontSize: 14, font: Fonts.WorkSansBlack);
            connectManuallyHint.name = nameof(connectManuallyHint);
            connectManuallyHint.Color = Colors.White;
            connectManuallyHint.Size = new Vector2(200, 60);
            connectManuallyHint.Alignment = TextAnchor.MiddleLeft;
            connectManuallyHint.HorizontalOverflow = HorizontalWrapMode.Wrap;
            connectManuallyHint.VerticalOverflow = VerticalWrapMode.Truncate;
        }

        public virtual void SetState(bool isAdapterOn)
        {
            // With the adapter off, card 1's check mark is hidden, and cards 2 and 3 and both
            // action buttons become non-interactive; turning the adapter on reverses all five
            // settings.
            requirementCard1.IconRight.Active = isAdapterOn;
            requirementCard2.Interactable = isAdapterOn;
            requirementCard3.Interactable = isAdapterOn;
            StartScanButton.Interactable = isAdapterOn;
            ConnectManuallyButton.Interactable = isAdapterOn;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            var verticalSpaces = GetLayoutVerticalSpaces();

            // labels
            SydenorLogoImage.Top = Inset;
            SydenorLogoImage.Left = Inset;

            connectTrainerHeader.TrimSize();
            // Worked example with spaces {8, 40, 32} and the logo ending at y 112: the header
            // starts at 152. If the header trims to 48 high, the subtitle starts at 208, and card
            // 1 starts 32 below the subtitle.
            connectTrainerHeader.Top = SydenorLogoImage.Bottom + verticalSpaces[1];
            connectTrainerHeader.Left = Inset;

            connectTrainerCheckLabel.TrimSize();
            connectTrainerCheckLabel.Top = connectTrainerHeader.Bottom + verticalSpaces[0];
            connectTrainerCheckLabel.Left = Inset;

            // requirement cards
            requirementCard1.Width = Width - Inset * 2;
            requirementCard1.Top = connectTrainerCheckLabel.Bottom + verticalSpaces[2];
            requirementCard1.Left = Inset;

            requirementCard2.Width = Width - Inset * 2;
            requirementCard2.Top = requirementCard1.Bottom + verticalSpaces[1];
            requirementCard2.Left = Inset;

            requirementCard3.Width = Width - Inset * 2;
            requirementCard3.Top = requirementCard2.Bottom + verticalSpaces[1];
            requirementCard3.Left = Inset;

            // close button
            CloseButton.Top = Inset;
            CloseButton.Right = Width - Inset;

            // buttons
            StartScanButton.Bottom = Height - Inset;
            StartScanButton.Right = Width - Inset;

            ConnectManuallyButton.Bottom = Height - Inset;
            ConnectManuallyButton.Left = Inset;

            connectManuallyHint.CenterY = ConnectManuallyButton.CenterY;
            // The hint sits 25 to the right of the manual-connect button and shares its vertical
            // center, so it relies on that button's position being set just above.
            connectManuallyHint.Left = ConnectManuallyButton.Right + 25;
        }
    }
}
