/*
 * The mobile layout for a marketing dialog. It puts the image on the left, and the title, message
 * and buttons in a 450-wide column to its right. AdjustHeight starts from the insets and grows
 * width and height by each part that is present. LayoutChildren then places the parts from the
 * top-left inset and pins the buttons to the bottom edge.
 */
using System.Linq;
using Sydenor.UI.Common.Navigation;
using UnityEngine;

namespace Sydenor.UI.Dialog.Marketing {

  public class MarketingDialogMobile : MarketingDialogBase {

    private const float TextWidth = 450f;
    private static readonly Vector2 ImageSize = new Vector2(400f, 300f);

    protected override void AdjustHeight() {
      imageView.Size = ImageSize;
      Width                         = Insets.leftRight;
      Height                        = Insets.topBottom;

      // Text labels are trimmed to the 450 column width before their heights are read.
      if (IsTitle)  titleLabel.TrimSize(TextWidth);
      if (IsMessage) messageLabel.TrimSize(TextWidth);

      if (IsImage) {
        Width  += imageView.Width;
        // With an image, only its 300 height is added; text beside it does not add height.
        Height += ImageSize.y;
      }
      else {
        if (IsTitle)   Height += titleLabel.Height;
        if (IsMessage) Height += messageLabel.Height;
        if (IsTitle && IsMessage) Height += 20f;
      }

      // The button row height is added when there is no text or no image. When an image and text
      // are both present, the buttons sit within the image's height.
      if (!IsTitle && !IsMessage || !IsImage) {
        Height += Spacing + (buttons.Count > 0 ? buttons.Max(button => button.Height) : 0f);
      }

      if (IsTitle || IsMessage) {
        Width += TextWidth;
        if (IsImage) Width += Spacing;
      }
    }

    protected override void LayoutChildren() {
      base.LayoutChildren();

      imageView.Top  = Insets.top;
      imageView.Left = Insets.left;
      // Text and buttons start to the right of the image only when both an image and some text
      // exist.
      var titleLeft = IsImage && (IsTitle || IsMessage) ? imageView.Right + Spacing : Insets.left;
      if (IsTitle) {
        titleLabel.Top = Insets.top;
        titleLabel.Left     = titleLeft;
      }
      if (IsMessage) {
        messageLabel.Top = IsTitle ? titleLabel.Bottom + 20f : Insets.top;
        messageLabel.Left    = titleLeft;
      }
      if (buttons.Count <= 0) return;
      if (buttons.Count == 2) buttons[0].Left = titleLeft;
      buttons[buttons.Count - 1].Right = Width - Insets.right;
      buttons.ForEach(button => button.Bottom = Height - Insets.bottom);
    }

  }
}
