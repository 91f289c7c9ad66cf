using System;
using Sydenor.UI.RemoteAnalytics.Model;

namespace Sydenor.UI.Dialog.Marketing
{
    /// <summary>
    /// Content of a marketing dialog: texts, picture, up to two buttons and the close button's
    /// analytics id.
    /// </summary>
    public interface IMarketingDialogViewModel
    {
        string Title { get; }

        string Message { get; }

        Uri ImageUrl { get; }

        MarketingButtonViewModel PrimaryButton { get; }

        MarketingButtonViewModel SecondaryButton { get; }

        AnalyticsComponentButtonId CloseButtonAnalyticsId { get; }
    }
}
