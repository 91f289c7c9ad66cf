/*
 * Base about screen. Awake adds the controller, Initialize builds every view from the sizes chosen
 * by SetupSizes, and Update polls the controller's update flags each frame. When the check
 * button's visibility changes, Update asks for a new layout and rebuilds navigation.
 * LayoutChildren sizes the two top frames to their taller column, places the links and the bottom
 * frame beneath them, and then calls SetupNavigation. FillCustomerCareData can arrive after the
 * screen closed and does nothing then.
 */
using System;
using Sydenor.Backend.Common.Misc.CustomerCare;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Menu
{
    /// <summary>
    /// Base of the about screen: logo, version and update state in the left top frame, customer
    /// care contacts in the right one, and the data policy, third-party and deactivate account
    /// links below. Platform subclasses supply the title view, sizes and navigation.
    /// </summary>
    public abstract class AboutScreenBase : ScreenWithBackground
    {
        private const string LogoPath = "Sprites/Logo";

        /// <summary>
        /// Added in Awake; Initialize reads its version and update flags.
        /// </summary>
        protected AboutScreenController controller;
        protected UINavigation navigation;
        protected TitleViewBase title;
        protected UIImage logo;
        protected UIView mainInfoBackgroundLeft;
        protected UIView mainInfoBackgroundRight;
        protected UIView deactivateAccountBackground;
        protected UILabel versionLabel;
        protected UILabel updateStateLabel;
        protected UIButton checkForUpdateButton;
        protected UIButton updateButton;
        protected UILabel customerCareLabel;
        protected UILabel moreInfoLinkLabel;
        protected UILabel thirdPartyLinkLabel;
        protected UILabel deactivateAccountButton;

        /// <summary>
        /// Size fields are filled by SetupSizes, and subclasses may override them before any view
        /// is created.
        /// </summary>
        protected int halfSpacing;
        protected int spacing;
        protected int viewTitleSize;
        protected int regularSize;
        protected int largeSize;
        protected int sp8;
        protected int sp16;
        protected int sp22;
        protected int sp24;
        protected int sp32;
        protected int sp40;
        protected int sp112;
        protected int TopFramesWidth;
        /// <summary>
        /// Recomputed on every layout by UpdateBackgroundColumnsHeight; the value set in SetupSizes
        /// is only the starting one.
        /// </summary>
        protected int TopFramesHeight;
        protected int BottomFrameHeight;
        protected int contentWidth;

        protected override void Awake()
        {
            base.Awake();
            controller = AddComponent<AboutScreenController>();
        }

        protected abstract TitleViewBase CreateTitleView();

        protected override void Initialize()
        {
            base.Initialize();
            CloseOnEscape = true;
            // Sizes must be set before the views are built, since CreateFrame uses sp16 and the
            // logo size uses sp112.
            SetupSizes();

            title = CreateTitleView();
            title.SetTitle(I18n.Other.Get("menuAbout"));
            title.CloseButtonAction = Close;

            logo = Create<UIImage>(transform, nameof(logo));
            logo.Sprite = Resources.Load<Sprite>(LogoPath);
            logo.PreserveAspect = true;
            // With the desktop sizes the logo box is 224 × 56.
            logo.Size = new Vector2(sp112 * 2, sp112 / 2);

            mainInfoBackgroundLeft = CreateFrame(nameof(mainInfoBackgroundLeft));
            mainInfoBackgroundRight = CreateFrame(nameof(mainInfoBackgroundRight));

            versionLabel = CreateLabel(mainInfoBackgroundLeft.transform, regularSize);
            versionLabel.Text = I18n.Other.Get("aboutVersionNumberTitle") + " " + controller.Version;
            updateStateLabel = CreateLabel(mainInfoBackgroundLeft.transform, regularSize);
            checkForUpdateButton = ButtonFactory.CreateWhite(mainInfoBackgroundLeft.transform, I18n.Other.Get("aboutCheckForUpdateButton"));
            // After a forced check the screen asks for a new layout, because the state label and
            // buttons may change size.
            checkForUpdateButton.OnClick.AddListener(() =>
            {
                controller.ForceCheckForUpdate();
                NeedsLayoutChildren = true;
            });
            updateButton = ButtonFactory.CreateGreen(mainInfoBackgroundLeft.transform, I18n.Other.Get("aboutNewVersionAvailableLabel"));
            updateButton.OnClick.AddListener(controller.OpenUpdateScreenOrStore);

            customerCareLabel = CreateLabel(mainInfoBackgroundRight.transform, regularSize);
            customerCareLabel.Text = I18n.Other.Get("aboutCustomerCare");

            // Link labels are parented to the screen itself, not to a frame.
            moreInfoLinkLabel = CreateLinkLabel(I18n.Other.Get("aboutMoreInfoLink"), AboutScreenController.OpenSydenorWeb);
            thirdPartyLinkLabel = CreateLinkLabel(I18n.Other.Get("aboutThirdPartyLabel"), AboutScreenController.OpenThirdPartyLibraries);

            deactivateAccountBackground = CreateFrame(nameof(deactivateAccountBackground));
            deactivateAccountButton = CreateLabel(deactivateAccountBackground.transform, regularSize);
            deactivateAccountButton.name = nameof(deactivateAccountButton);
            // The Button component makes the label clickable; CreateDeactivateAccountLinkLabel
            // attaches the click, and a subclass may override it.
            deactivateAccountButton.AddComponent<Button>();
            CreateDeactivateAccountLinkLabel();

            // Navigation is added only after every control it may use exists.
            navigation = AddComponent<UINavigation>();
            // Sets the initial button visibility, so the first layout measures the right button.
            UpdateUpdateState();
        }

        protected override void Update()
        {
            base.Update();
            // The update flags change while a check runs, so the state is followed every frame
            // and the navigation rebuilt only when the visible button changes.
            bool checkVisible = checkForUpdateButton.Active;
            UpdateUpdateState();
            if (checkVisible != checkForUpdateButton.Active)
            {
                NeedsLayoutChildren = true;
                SetupNavigation();
            }
        }

        /// <summary>
        /// One button at most is visible. A new version needs update support, no check running, a
        /// downloaded update and an out-of-date app. For example, while a check runs newVersion is
        /// false, so the check button shows but is disabled and the label shows the checking text.
        /// Without update support both buttons and the label are hidden and the text is empty.
        /// </summary>
        private void UpdateUpdateState()
        {
            bool supported = controller.UpdateSupported;
            bool newVersion = supported && !controller.UpdateCheckInProgress && controller.UpdateDownloaded && !controller.IsApplicationUpToDate;
            updateButton.Active = newVersion;
            checkForUpdateButton.Active = supported && !newVersion;
            checkForUpdateButton.Interactable = !controller.UpdateCheckInProgress;
            updateStateLabel.Active = supported;
            updateStateLabel.Text = !supported ? string.Empty
                : controller.UpdateCheckInProgress ? I18n.Other.Get("aboutCheckForUpdateLabel")
                : newVersion ? I18n.Other.Get("aboutNewVersionAvailableLabel")
                : controller.IsApplicationUpToDate ? I18n.Other.Get("aboutApplicationUpToDateLabel")
                : string.Empty;
        }

        /// <summary>
        /// Frames are children of the screen with a faint white background and rounded corners.
        /// </summary>
        private UIView CreateFrame(string frameName)
        {
            var frame = Create<UIView>(transform, frameName);
            frame.BackgroundColor = Colors.White15;
            frame.SetCornerRadius(sp16);
            return frame;
        }

        private UILabel CreateLabel(Transform parent, int size)
        {
            var label = LabelFactory.Create(parent, size);
            label.Color = Colors.White;
            return label;
        }

        private UILabel CreateLinkLabel(string text, Action onClick)
        {
            var label = CreateLabel(transform, regularSize);
            label.Text = text;
            label.FontStyle = FontStyles.Underline;
            label.AddComponent<Button>().onClick.AddListener(() => onClick());
            return label;
        }

        /// <summary>
        /// Sets the deactivate account link; subclasses without links show the URL instead.
        /// </summary>
        protected virtual void CreateDeactivateAccountLinkLabel()
        {
            deactivateAccountButton.Text = I18n.Other.Get("aboutDeactivateAccount");
            deactivateAccountButton.FontStyle = FontStyles.Underline;
            deactivateAccountButton.GetComponent<Button>().onClick.AddListener(controller.OpenDeactivateAccountUrl);
        }

        /// <summary>
        /// Desktop sizes; mobile scales them down.
        /// </summary>
        protected virtual void SetupSizes()
        {
            halfSpacing = 12;
            spacing = 24;
            viewTitleSize = 25;
            regularSize = 16;
            largeSize = 19;
            sp8 = 8;
            sp16 = 16;
            sp22 = 22;
            sp24 = 24;
            sp32 = 32;
            sp40 = 40;
            sp112 = 112;
            TopFramesWidth = 420;
            TopFramesHeight = 300;
            BottomFrameHeight = 40;
            // Text inside a frame gets 28 less than the frame's width: 392 for 420.
            contentWidth = TopFramesWidth - 28;
        }

        /// <summary>
        /// Shows the customer care contacts; called after an await, so a closed screen ignores it.
        /// </summary>
        public void FillCustomerCareData(CustomerCareContactData contact)
        {
            // After an await the Unity object may already be destroyed; a null contact also leaves
            // the label as it is.
            if (this == null || IsDestroyed() || contact == null)
            {
                return;
            }

            var text = I18n.Other.Get("aboutCustomerCare");
            // Phone and WhatsApp lines appear only when their arrays have entries; several numbers
            // are joined with commas.
            if (contact.Phone != null && contact.Phone.Length > 0)
            {
                text += "\n" + I18n.Other.Get("aboutPhones") + ": " + string.Join(", ", contact.Phone);
            }
            if (contact.WhatsApp != null && contact.WhatsApp.Length > 0)
            {
                text += "\n" + I18n.Other.Get("aboutPhoneWhatsUp") + ": " + string.Join(", ", contact.WhatsApp);
            }
            DateTime? from = contact.GetLocalTimeFrom();
            DateTime? to = contact.GetLocalTimeTo();
            // Opening hours appear only when both local times exist, as days from–to followed by
            // HH:mm times.
            if (from.HasValue && to.HasValue)
            {
                text += "\n" + I18n.Other.Get("aboutOpeningHours") + ": "
                    + string.Format(I18n.Other.Get("aboutOpeningDaysFromTo"), contact.DayFrom, contact.DayTo)
                    + " " + from.Value.ToString("HH:mm") + " – " + to.Value.ToString("HH:mm");
            }
            customerCareLabel.Text = text;
            NeedsLayoutChildren = true;
        }

        protected virtual void LayoutHeader()
        {
            title.Width = Width;
            title.Layout(0.5f, 0f, 0.5f, 0f, 0f, 0f, 0f, 0f);
            logo.Layout(0.5f, 0f, 0.5f, 0f, 0f, title.Bottom + sp24, 0f, 0f);
        }

        /// <summary>
        /// Both top frames take the height of the taller column plus spacing above and below.
        /// </summary>
        protected virtual void UpdateBackgroundColumnsHeight(int leftHeight, int rightHeight)
        {
            // The taller column plus spacing above and below: columns of 150 and 200 give 200 + 24
            // + 24 = 248 for both frames.
            TopFramesHeight = Mathf.RoundToInt(Mathf.Max(leftHeight, rightHeight) + spacing + spacing);
            mainInfoBackgroundLeft.Size = new Vector2(TopFramesWidth, TopFramesHeight);
            mainInfoBackgroundRight.Size = new Vector2(TopFramesWidth, TopFramesHeight);
        }

        protected virtual void SetupNavigation()
        {
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            LayoutHeader();

            versionLabel.TrimSize(contentWidth);
            updateStateLabel.TrimSize(contentWidth);
            checkForUpdateButton.SetPreferredWidth();
            updateButton.SetPreferredWidth();
            customerCareLabel.TrimSize(contentWidth);

            // Only one button is visible, so the left column height uses that one.
            UIButton shownButton = updateButton.Active ? updateButton : checkForUpdateButton;
            float leftHeight = versionLabel.Height;
            // With update support the state label and button are added: version 20, label 20 and
            // button 44 give 20 + 12 + 20 + 12 + 44 = 108.
            if (controller.UpdateSupported)
            {
                leftHeight += halfSpacing + updateStateLabel.Height + halfSpacing + shownButton.Height;
            }
            UpdateBackgroundColumnsHeight(Mathf.RoundToInt(leftHeight), Mathf.RoundToInt(customerCareLabel.Height));

            float top = logo.Bottom + sp32;
            // The two frames sit symmetrically about the centre with a 24-unit gap: the left one
            // ends at Width/2 − 12 and the right one starts at Width/2 + 12.
            mainInfoBackgroundLeft.Left = Width / 2 - halfSpacing - TopFramesWidth;
            mainInfoBackgroundLeft.Top = top;
            mainInfoBackgroundRight.Left = Width / 2 + halfSpacing;
            mainInfoBackgroundRight.Top = top;

            versionLabel.Left = spacing;
            versionLabel.Top = spacing;
            updateStateLabel.Left = spacing;
            updateStateLabel.Top = versionLabel.Bottom + halfSpacing;
            checkForUpdateButton.Left = spacing;
            checkForUpdateButton.Top = updateStateLabel.Bottom + halfSpacing;
            // Both buttons take the same place, since only one of them is ever visible.
            updateButton.Left = spacing;
            updateButton.Top = updateStateLabel.Bottom + halfSpacing;
            customerCareLabel.Left = spacing;
            customerCareLabel.Top = spacing;

            moreInfoLinkLabel.TrimSize(contentWidth);
            moreInfoLinkLabel.CenterX = Width / 2;
            moreInfoLinkLabel.Top = mainInfoBackgroundLeft.Bottom + sp24;
            thirdPartyLinkLabel.TrimSize(contentWidth);
            thirdPartyLinkLabel.CenterX = Width / 2;
            thirdPartyLinkLabel.Top = moreInfoLinkLabel.Bottom + sp8;

            // The bottom frame spans both top frames and the gap between them (2 × 420 + 24 =
            // 864). It is at least 40 high, or the label height plus 64.
            deactivateAccountButton.TrimSize(TopFramesWidth * 2);
            deactivateAccountBackground.Size = new Vector2(TopFramesWidth * 2 + spacing, Mathf.Max(BottomFrameHeight, deactivateAccountButton.Height + sp16 * 2 + sp32));
            deactivateAccountBackground.CenterX = Width / 2;
            deactivateAccountBackground.Top = thirdPartyLinkLabel.Bottom + sp24;
            deactivateAccountButton.CenterX = deactivateAccountBackground.Width / 2;
            deactivateAccountButton.CenterY = deactivateAccountBackground.Height / 2;

            // Navigation is rebuilt after layout so it follows the current positions and the
            // visible buttons.
            SetupNavigation();
        }
    }
}
