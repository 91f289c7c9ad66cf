/*
 * Holds the read-only content of a marketing dialog: title, message, image URL, up to two buttons
 * and an analytics id for the close button. Values can only be set through the nested Builder,
 * whose With methods each store one field and return the same builder so calls can be chained;
 * Build then copies the stored fields into a new instance. Two static factories use the builder to
 * produce the limited-access dialog and the trial-extension result dialog. Any field a factory
 * does not set stays null.
 */
using System;
using Sydenor.Backend.User.Subscription.TrialExtension;
using Sydenor.Backend.User.Subscription;
using Sydenor.UI.Utils;
using Sydenor.UI.RemoteAnalytics.Model;
using PeldaRia.UI.Dialogs;

namespace Sydenor.UI.Dialog.Marketing
{
    public class BasicMarketingDialogViewModel : IMarketingDialogViewModel
    {
        /// <summary>
        /// The setters are private, so only the nested Builder's Build can assign these properties;
        /// each property stays null unless it was given to the builder.
        /// </summary>
        public string Title { get; private set; }
        public string Message { get; private set; }
        public Uri ImageUrl { get; private set; }
        public MarketingButtonViewModel PrimaryButton { get; private set; }
        public MarketingButtonViewModel SecondaryButton { get; private set; }
        public AnalyticsComponentButtonId CloseButtonAnalyticsId { get; private set; }
        
        public static BasicMarketingDialogViewModel CreateLimitedAccessDialog(LimitedAccessType limitedAccessType)
        {
            // Only LimitedAccessType.TrialExpired gets the trial-expired title; every other value
            // falls through to the subscription-expired title.
            return new Builder()
                .WithTitle(I18n.Dashboard.Get(limitedAccessType == LimitedAccessType.TrialExpired ? "subscriptionLimitedAccessDialogTrialExpired" : "subscriptionLimitedAccessDialogSubscriptionExpired"))
                .WithMessage(I18n.Dashboard.Get("subscriptionLimitedAccessDialogMessage"))
                .WithImageUrl(Backend.Http.HttpUtils.CreateEndpointUri(new Uri(Backend.Settings.AppConfig.CdnUrl), "AppDialogImages/limited_access_dialog_picture.jpg"))
                .WithPrimaryButton(new MarketingButtonViewModel(I18n.Dashboard.Get("subscriptionButtonUpgradeText"), DialogActionStyle.Default,
                    analyticId: new AnalyticsComponentButtonId("LimitedAccessDialog_BuyButton",
                            "MarketingDialog_LimitedAccessDialog_BuyButton")))
                .WithAnalyticsCloseButton(new AnalyticsComponentButtonId("LimitedAccessDialog_CloseButton",
                    "MarketingDialog_LimitedAccessDialog_CloseButton"))
                .Build();
        }
        
        public static BasicMarketingDialogViewModel CreateExtendedTrialDialog(ExtendTrialApiGatewayOperationResult result)
        {
            // This builds no message, image, secondary button or close-button analytics id, so
            // those properties stay null, and the primary button carries no analytics id.
            return new Builder()
                .WithTitle(result.Success ? I18n.Dashboard.Get("extendedTrialDialogSuccessMessage") : result.FailureReason.ToLocalizationString())
                .WithPrimaryButton(new MarketingButtonViewModel(I18n.General.Get("continueButton"), DialogActionStyle.Default))
                .Build();
        }
        
        /// <summary>
        /// Each With call overwrites its field, so the last value given wins; the builder is not
        /// reset by Build, so one builder can produce several instances with the same values.
        /// </summary>
        public class Builder
        {
            private string title;
            private string message;
            private Uri imageUrl;
            private MarketingButtonViewModel primaryButton;
            private MarketingButtonViewModel secondaryButton;
            private AnalyticsComponentButtonId closeButtonAnalyticsId;

            public Builder WithTitle(string title)
            {
                this.title = title;
                
                return this;
            }

            public Builder WithMessage(string message)
            {
                this.message = message;

                return this;
            }

            public Builder WithImageUrl(Uri imageUrl)
            {
                this.imageUrl = imageUrl;

                return this;
            }

            public Builder WithPrimaryButton(MarketingButtonViewModel primaryButton)
            {
                this.primaryButton = primaryButton;

                return this;
            }

            public Builder WithSecondaryButton(MarketingButtonViewModel secondaryButton)
            {
                this.secondaryButton = secondaryButton;

                return this;
            }

            public Builder WithAnalyticsCloseButton(AnalyticsComponentButtonId closeButtonAnalyticsId)
            {
                this.closeButtonAnalyticsId = closeButtonAnalyticsId;

                return this;
            }

            /// <summary>
            /// Copies the builder's current field values into a new view model, with no validation,
            /// so unset parts come out null.
            /// </summary>
            public BasicMarketingDialogViewModel Build()
            {
                return new BasicMarketingDialogViewModel()
                {
                    Title = title,
                    Message = message,
                    ImageUrl = imageUrl,
                    PrimaryButton = primaryButton,
                    SecondaryButton = secondaryButton,
                    CloseButtonAnalyticsId = closeButtonAnalyticsId
                };
            }
        }
    }
}
