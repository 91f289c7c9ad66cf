using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using Sydenor.UI.WebBrowser;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Dashboard.Challenge
{
    /// <summary>
    /// Overlay that shows the web page of a challenge in a web view over a dimmed background; the
    /// close button (or Escape) closes it.
    /// </summary>
    public class ChallengeDetailWebView : BaseScreen
    {
        private UIImage background;

        private UIButton closeButton;

        private WebView webView;

        protected override void Initialize()
        {
            base.Initialize();
            CloseOnEscape = true;

            background = UIRect.Create<UIImage>(transform, nameof(background));
            background.Color = Colors.Black70;

            webView = UIRect.Create<WebView>(transform, nameof(webView));

            closeButton = ButtonFactory.Create(transform, style: ButtonStyle.Round, size: ButtonSize.Plain);
            closeButton.name = nameof(closeButton);
            closeButton.Size = new Vector2(48, 48);
            closeButton.Image.Size = new Vector2(32, 32);
            closeButton.Icon = Resources.Load<Sprite>("Images/Common/closeOverlay");
            closeButton.BackgroundColor = Colors.Clear;
            closeButton.OnClick.AddListener(Close);
        }

        /// <summary>
        /// Loads the page; the browser loads it as soon as it is ready.
        /// </summary>
        public void SetUrl(string url)
        {
            webView.Url = url;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            background.Size = Size;
            background.Layout(.5f, .5f, .5f, .5f, 0, 0, 0, 0);

            // The page takes 80% of the width and 85% of the height, centred.
            webView.Size = new Vector2(Size.x * 0.8f, Size.y * 0.85f);
            webView.Layout(.5f, .5f, .5f, .5f, 0, 0, 0, 0);

            // Pinned to the top-right corner.
            closeButton.Layout(1, 0, 1, 0, 0, 10, 10, 0);
        }
    }
}
