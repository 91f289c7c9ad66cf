/*
 * Turns an in-app message record into the marketing dialog's view model. It copies the title and
 * message, parses the image URL and builds up to two buttons. Missing button text falls back to
 * the localized close or link labels. No close-button analytics id is provided.
 */
using System;
using Sydenor.UI.Braze.Data;
using Sydenor.UI.RemoteAnalytics.Model;
using PeldaRia.UI.Dialogs;

namespace Sydenor.UI.Dialog.Marketing {
  public class ProductNewsDialogViewModel : IMarketingDialogViewModel {

    public string                         Title             { get; }
    public string                         Message           { get; }
    public Uri                            ImageUrl          { get; }
    public InAppMessageData               InAppMessage      { get; }
    public MarketingButtonViewModel       PrimaryButton     { get; }
    public MarketingButtonViewModel       SecondaryButton   { get; }
    public AnalyticsComponentButtonId     CloseButtonAnalyticsId => null;


    public ProductNewsDialogViewModel(InAppMessageData messageData) {
      // A null message throws at once; the other fields are copied as they are.
      InAppMessage = messageData ?? throw new ArgumentNullException(nameof(messageData));
      
      Title        = messageData.Title;
      Message      = messageData.Message;
      // ImageUrl stays null when the string is null or not an absolute URI.
      if (Uri.TryCreate(messageData.ImageUrl, UriKind.Absolute, out var imageUrl)) ImageUrl = imageUrl;
      var buttonData = messageData.GetPrimaryButton();
      if (buttonData != null) {
        // The primary button is still created when the action URI fails to parse; its action is
        // then null.
        Uri.TryCreate(buttonData.ActionUri, UriKind.Absolute, out var action);
        PrimaryButton = new MarketingButtonViewModel(buttonData.Text ?? I18n.General.Get("closeButton"),
                                                 DialogActionStyle.Default,
                                                 action);
      }
      buttonData = messageData.GetSecondaryButton();
      // The secondary button needs a click action type of "URI", in any letter case, and an
      // absolute action URI; otherwise it stays null. When created, it uses the destructive style.
      if (buttonData != null && string.Equals(buttonData.ClickActionType, "URI", StringComparison.OrdinalIgnoreCase)
                             && Uri.TryCreate(buttonData.ActionUri, UriKind.Absolute, out var actionUri)) {
        SecondaryButton = new MarketingButtonViewModel(buttonData.Text ?? I18n.General.Get("linkButton"),
                                                       DialogActionStyle.Destructive,
                                                       actionUri);
      }
    }
  }
}
