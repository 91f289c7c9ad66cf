/*
 * A subscription offer dialog. It shows a title, a message, a green purchase button, an optional
 * restore button on the same row, a full-width divider, terms and privacy text links, and a round
 * close button at the top-right corner. Every button invokes a nullable callback with the dialog
 * itself, leaving the response to the owner. Initialize creates all children before calling
 * SetPreferredSize, and the overridden AdjustWidth, AdjustHeight and LayoutChildren read those
 * children to size and place them. UpdateNavigation rebuilds the focus graph, so call it again
 * after ShowRestoreButton to include the restore button.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.User.Subscription.Store;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Subscription
{
    [UsedImplicitly]
    public class SubscriptionDialogNew : UIDialog
    {
        private const string CloseButtonIconPath = "Images/Common/close-segmentation";
        private const string CloseButtonShadowPath = "Images/Common/buttonShadow";
        private static readonly Insets DefaultInsets = new Insets(32, 36, 32, 16);
        private const int DefaultSpacing = 32;
        private const float DefaultMaxWidth = 430;
        private const int DefaultBorderWidth = 1;

        /// <summary>
        /// Resolved in Awake because Initialize reads its LocalizedPriceString for the purchase
        /// label.
        /// </summary>
        private IapSubscriptionManager subscriptionManager;
        private UIButton purchaseButton;
        private UIButton restoreButton;
        private UIButton termsButton;
        private UIButton privacyButton;
        private UIButton closeButton;
        private UIImage buttonShadowImage;
        private UIView delimiterLineView;

        /// <summary>
        /// Purchase action
        /// </summary>
        [CanBeNull] public Action<SubscriptionDialogNew> PurchaseAction { get; set; }

        /// <summary>
        /// Restore purchase action
        /// </summary>
        [CanBeNull] public Action<SubscriptionDialogNew> RestoreAction { get; set; }

        /// <summary>
        /// Opens terms of use
        /// </summary>
        [CanBeNull] public Action<SubscriptionDialogNew> TermsOfUseAction { get; set; }

        /// <summary>
        /// Opens privacy policy
        /// </summary>
        [CanBeNull] public Action<SubscriptionDialogNew> PrivacyPolicyAction { get; set; }

        /// <summary>
        /// Close action button
        /// </summary>
        [CanBeNull] public Action<SubscriptionDialogNew> CloseAction { get; set; }

        protected override void Awake()
        {
            base.Awake();

            subscriptionManager = IoC.Get<IapSubscriptionManager>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            Insets = DefaultInsets;
            Spacing = DefaultSpacing;
            MaxWidth = DefaultMaxWidth;
            BackgroundColor = Colors.Workouts.Surface;
            SetCornerRadius(16);
            BorderColor = Colors.Workouts.White16;
            BorderWidth = DefaultBorderWidth;

            SetTitle(I18n.Other.Get("subscriptionDialogTitle").ToUpper());
            SetMessage(I18n.Other.Get("subscriptionDialogDescription"));

            // When the price string is null or empty, the generic subscribe text is used.
            // Otherwise the price is inserted into the label.
            var purchaseDialogAction = new DialogAction(
                !string.IsNullOrEmpty(subscriptionManager.LocalizedPriceString)
                    ? I18n.Dashboard.Get("subscribeForPriceDialogText", subscriptionManager.LocalizedPriceString)
                    : I18n.Dashboard.Get("subscribeDialogText"), 
                DialogActionStyle.Default,
                () => { PurchaseAction?.Invoke(this); });

            AddAction(purchaseDialogAction);
            // AddAction appends a new button to buttons, and Last() takes the one just added. The
            // lookup must directly follow its AddAction.
            purchaseButton = buttons.Last();
            ButtonFactory.Workouts.SetStyle(purchaseButton, ButtonFactory.Workouts.ButtonStyle.Plain, ButtonSize.Small, IconPosition.Left);

            purchaseButton.BackgroundColor = Colors.Workouts.Malachite;
            purchaseButton.Label.Color = Colors.Workouts.Black;
            purchaseButton.Image.Color = Colors.Workouts.Black;
            
            var termsDialogAction = new DialogAction(
                I18n.Other.Get("termsOfUseLabel"),
                DialogActionStyle.Default,
                () => { TermsOfUseAction?.Invoke(this); });
            
            AddAction(termsDialogAction);
            termsButton = buttons.Last();
            ButtonFactory.Workouts.SetStyle(termsButton, ButtonFactory.Workouts.ButtonStyle.Plain, ButtonSize.Small, IconPosition.Left);
            
            termsButton.Label.Color = Colors.Workouts.White;
            termsButton.BackgroundColor = Colors.Clear;
            // Zero side insets, a clear background and the width-to-label sizing in LayoutChildren
            // make terms and privacy render as plain text links.
            termsButton.LeftInset = 0;
            termsButton.RightInset = 0;
            termsButton.Height = 20;
            termsButton.Label.Alignment = TextAnchor.MiddleLeft;
            
            var privacyDialogAction = new DialogAction(
                I18n.Other.Get("privacyPolicyLabel"),
                DialogActionStyle.Default,
                () => { PrivacyPolicyAction?.Invoke(this); });
            
            AddAction(privacyDialogAction);
            privacyButton = buttons.Last();
            ButtonFactory.Workouts.SetStyle(privacyButton, ButtonFactory.Workouts.ButtonStyle.Plain, ButtonSize.Small, IconPosition.Left);
            
            privacyButton.Label.Color = Colors.Workouts.White;
            privacyButton.BackgroundColor = Colors.Clear;
            privacyButton.LeftInset = 0;
            privacyButton.RightInset = 0;
            privacyButton.Height = 20;
            privacyButton.Label.Alignment = TextAnchor.MiddleLeft;

            buttonShadowImage = Create<UIImage>(transform, nameof(buttonShadowImage));
            buttonShadowImage.Size = new Vector2(65, 65);
            buttonShadowImage.Sprite = Resources.Load<Sprite>(CloseButtonShadowPath);
            buttonShadowImage.Color = new Color(1, 1, 1, 0.3f);

            closeButton = Create<UIButton>(transform, nameof(closeButton));
            closeButton.BackgroundColor = Colors.Workouts.Surface;
            closeButton.Size = Vector2.one * 40;
            // A radius of half the 40-unit width turns the close button into a circle.
            closeButton.SetCornerRadius(closeButton.Width * 0.5f);
            closeButton.Icon = Resources.Load<Sprite>(CloseButtonIconPath);
            closeButton.OnClick.AddListener(() => { CloseAction?.Invoke(this); });
            closeButton.Image.Color = Colors.Workouts.White;
            closeButton.Image.Size = new Vector2(14, 14);
            closeButton.AddComponent<MouseOverPointer>();

            delimiterLineView = Create<UIView>(transform, nameof(delimiterLineView));
            delimiterLineView.BackgroundColor = Colors.Workouts.White;
            delimiterLineView.Height = 1;
            
            // Must come after every child exists, since the overridden size methods read
            // purchaseButton, termsButton, privacyButton and delimiterLineView.
            SetPreferredSize();
        }
        
        protected override UILabel CreateTitleLabel()
        {
            var label = base.CreateTitleLabel();
            LabelFactory.Workouts.SetDialogTitleStyle(label);
            return label;
        }

        protected override UILabel CreateMessageLabel()
        {
            var label = base.CreateMessageLabel();
            LabelFactory.Workouts.SetDialogMessageStyle(label);
            return label;
        }

        /// <summary>
        /// Shows restore purchase button
        /// </summary>
        public void ShowRestoreButton()
        {
            // Repeated calls return here, so the restore button is never added twice.
            if (restoreButton != null)
                return;

            var purchaseDialogAction = new DialogAction(
                I18n.Other.Get("subscriptionDialogRestorePurchaseButton"),
                DialogActionStyle.Cancel,
                () => { RestoreAction?.Invoke(this); });

            AddAction(purchaseDialogAction);
            restoreButton = buttons.Last();
            ButtonFactory.Workouts.SetStyle(restoreButton, ButtonFactory.Workouts.ButtonStyle.Plain, ButtonSize.Small, IconPosition.Left);

            restoreButton.BackgroundColor = Colors.Workouts.Surface;
            restoreButton.Label.Color = Colors.Workouts.Light;
            restoreButton.Image.Color = Colors.Workouts.Light;
            restoreButton.BorderWidth = 1;
            restoreButton.BorderColor = Colors.Workouts.Light;

            // The size is recomputed so the width includes the new button.
            SetPreferredSize();
        }

        protected override void AdjustHeight()
        {
            // The restore button shares the purchase row, so it adds no height. Spacing / 2 is
            // integer division, 16 with the default 32. For example, title 40, message 60 and
            // purchase 48 give 40+32+60+32+48+32+1+16+20 = 281, plus the top and bottom insets.
            Height = (
                Insets.top 
                + titleLabel.Height + Spacing 
                + messageLabel.Height + Spacing 
                + purchaseButton.Height + Spacing 
                + delimiterLineView.Height + Spacing / 2
                + termsButton.Height
                + Insets.bottom);
        }

        protected override void AdjustWidth()
        {
            // The width is the largest of four candidates: title, message, action row and footer.
            // When restore is shown, the action row adds its width plus one Spacing because it
            // sits beside the purchase button.
            float titleMaxWidth = titleLabel.Width + Insets.leftRight;
            float messageMaxWidth = messageLabel.Width + Insets.leftRight;

            float actionsMaxWidth = Insets.leftRight + purchaseButton.Width;

            if (restoreButton != null)
            {
                actionsMaxWidth += restoreButton.Width + Spacing;
            }
            
            float footerMaxWidth = Insets.leftRight + termsButton.Width + privacyButton.Width;

            Width = Mathf.Max(actionsMaxWidth, footerMaxWidth, titleMaxWidth, messageMaxWidth);
        }

        protected override void LayoutChildren()
        {
            if (titleLabel != null)
            {
                // The title is stretched to the full inner width that AdjustWidth settled on.
                titleLabel.Position = new Vector2(Insets.left, Insets.top);
                titleLabel.Width = Width - Insets.leftRight;
            }

            if (messageLabel != null)
            {
                messageLabel.Left = Insets.left;
                // Without a title, the message starts at the top inset.
                messageLabel.Top = titleLabel == null ? Insets.top : titleLabel.Bottom + Spacing;
            }

            // Purchase is right-aligned and restore, when present, is left-aligned on the same
            // row.
            purchaseButton.Top = messageLabel.Bottom + Spacing;
            purchaseButton.Right = Width - Insets.right;

            if (restoreButton != null)
            {
                restoreButton.Top = purchaseButton.Top;
                restoreButton.Left = Insets.left;
            }

            // The divider spans the whole dialog width, ignoring the side insets.
            delimiterLineView.Width = Width;
            delimiterLineView.Top = purchaseButton.Bottom + Spacing;

            // Links shrink to their label width, so privacy can be placed right after terms plus
            // one Spacing.
            termsButton.Width = termsButton.Label.Width;
            privacyButton.Width = privacyButton.Label.Width;

            privacyButton.Top = delimiterLineView.Bottom + Spacing / 2;
            termsButton.Top = privacyButton.Top;

            termsButton.Left = Insets.left;
            privacyButton.Left = termsButton.Right + Spacing;

            // Close and its shadow are centered on the point (Width, 0), the dialog's top-right
            // corner, so half of each extends outside the dialog.
            closeButton.Center = buttonShadowImage.Center = new Vector2(Width, 0);
        }

        /// <summary>
        /// Update navigation
        /// </summary>
        public void UpdateNavigation(UINavigation navigation)
        {
            // The graph is cleared first, so repeated calls rebuild it instead of adding duplicate
            // nodes.
            navigation.Deselect();
            navigation.Clear();

            var closeNode = navigation.Add(closeButton.ButtonComponent);
            // Restore gets a node only when it exists and is active.
            var restoreNode = restoreButton != null && restoreButton.Active ? navigation.Add(restoreButton.ButtonComponent) : null;
            var purchaseNode = navigation.Add(purchaseButton.ButtonComponent);
            var termsNode = navigation.Add(termsButton.ButtonComponent);
            var privacyNode = navigation.Add(privacyButton.ButtonComponent);

            // Without restore, terms goes up to purchase and purchase has no left link. With
            // restore, it sits left of purchase, links down to terms, and terms goes up to
            // restore. Privacy always goes up to purchase.
            closeNode.Down(purchaseNode);
            
            restoreNode?.Up(closeNode).Down(termsNode).Right(purchaseNode);
            
            purchaseNode.Up(closeNode).Down(privacyNode).Left(restoreNode);
            
            termsNode.Up(restoreNode ?? purchaseNode).Right(privacyNode);
            privacyNode.Up(purchaseNode).Left(termsNode);

            navigation.Default = closeNode;
            // Called after all links are set so the navigation uses the finished graph.
            navigation.UpdateTopology();
        }
    }
}
