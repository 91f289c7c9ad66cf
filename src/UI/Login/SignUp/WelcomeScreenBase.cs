/*
 * Shows the welcome screen after sign-up: a full-screen background under a dark overlay, a title
 * view whose close action logs out, the logo, a title, body text and a continue button that leads
 * to the profile editor. Awake attaches the controller, whose ShowLogin and ShowProfileScreen
 * Initialize then binds, so the controller must exist first. Subclasses only supply the title
 * view. LayoutChildren places everything from one 72 inset.
 */
using AiUnity.Common.Extensions;
using NLog;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Login.SignUp
{
    public abstract class WelcomeScreenBase : BaseScreen
    {
        const string BackgroundImagePath = "Images/Backgrounds/background_login";
        const string SydenorLogoPath = "Images/logoSydenorInverted";

        protected TitleViewBase TitleView;
        protected UIButton ContinueButton;

        UILabel titleLabel;
        UILabel contentLabel;
        UIRawImage sydenorLogo;
        
        UIRawImage backgroundImage;
        UIView overlayView;
        WelcomeScreenController controller;

        /// <summary>
        /// Subclasses create the platform's title view, and Initialize assigns its close action
        /// right after.
        /// </summary>
        protected abstract TitleViewBase CreateTitleView();

        protected override void Awake()
        {
            base.Awake();
            controller = this.AddComponent<WelcomeScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // background
            backgroundImage = UIRect.Create<UIRawImage>(base.transform, "backgroundImage");
            backgroundImage.Texture = Resources.Load<Texture2D>(BackgroundImagePath);
            overlayView = UIRect.Create<UIView>(base.transform, "overlayView");
            overlayView.BackgroundColor = Colors.Black64;

            // title view
            TitleView = CreateTitleView();
            TitleView.CloseButtonAction = controller.ShowLogin;

            // header labels
            sydenorLogo = UIRect.Create<UIRawImage>(base.transform, "sydenorLogo");
            sydenorLogo.Texture = Resources.Load<Texture2D>(SydenorLogoPath);
            // texture native size is incorrect so set custom size
            sydenorLogo.Size = new Vector2(126, 32);
            
            titleLabel = Factories.LabelFactory.Create(base.transform, 36, Fonts.WorkSansBlack);
            titleLabel.name = "titleLabel";
            titleLabel.Color = Colors.White;
            titleLabel.Alignment = TextAnchor.UpperLeft;
            titleLabel.Text = I18n.Other.Get("signupWelcomeScreenTitle");

            contentLabel = Factories.LabelFactory.Create(base.transform, 25, Fonts.WorkSansBold);
            contentLabel.name = "contentLabel";
            contentLabel.Color = Colors.White;
            contentLabel.Alignment = TextAnchor.UpperLeft;
            contentLabel.Text = I18n.Other.Get("signupWelcomeScreenContent");

            // continue button
            ContinueButton = Factories.ButtonFactory.CreateGreen(base.transform, I18n.General.Get("continueButton").ToUpper());
            ContinueButton.name = "ContinueButton";
            ContinueButton.OnClick.AddListener(controller.ShowProfileScreen);
            ContinueButton.SetPreferredWidth();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            float contentHorizontalInset = 72;

            // copy background size
            UIUtils.SetImageSizeToFill(backgroundImage, Width, Height);
            backgroundImage.Center = Size * 0.5f;
            overlayView.Size = backgroundImage.Size;
            overlayView.Center = backgroundImage.Center;

            // header labels
            sydenorLogo.Left = contentHorizontalInset - 5;
            sydenorLogo.Top = contentHorizontalInset;

            // Title and body text are limited to the width between the side insets; a 1280-wide
            // screen gives 1280 - 144 = 1136.
            titleLabel.TrimSize(Width - contentHorizontalInset * 2);
            titleLabel.Left = contentHorizontalInset;
            titleLabel.Top = sydenorLogo.Bottom + 25;

            ContinueButton.Right = Width - contentHorizontalInset;
            ContinueButton.Bottom = Height - contentHorizontalInset;

            contentLabel.Width = Width - contentHorizontalInset * 2;
            contentLabel.Height = ContinueButton.Bottom - contentLabel.Top - 50;
            contentLabel.Left = contentHorizontalInset;
            contentLabel.Top = titleLabel.Bottom + 25;
        }
    }
}
