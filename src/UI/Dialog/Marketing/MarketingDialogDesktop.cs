/*
 * The desktop layout for a marketing dialog: a fixed-width vertical stack of optional image, title
 * and message, with a button row below. AdjustHeight sizes the dialog from the parts present and
 * hides the image when it would not fit under the height cap. LayoutChildren then positions the
 * stack. SetNavigation links the close button and up to two buttons for keyboard and gamepad use.
 */
using System.Linq;
using Sydenor.UI.Common.Navigation;
using UnityEngine;

namespace Sydenor.UI.Dialog.Marketing {

  public class MarketingDialogDesktop : MarketingDialogBase {

    private const float DefaultMaxWidth  = 499f;
    private const float DefaultMaxHeight = 615f;

    protected override void Initialize() {
      base.Initialize();
      MaxWidth = DefaultMaxWidth;
    }

    protected override void AdjustHeight() {
      Width = DefaultMaxWidth;
      // Absent parts get zero height, so the sum below counts only the parts that are present.
      if (!IsTitle) titleLabel.Height   = 0f;
      if (!IsMessage) messageLabel.Height = 0f;
      if (!IsImage) imageView.Height    = 0f;
      // A 20-unit gap is added between title and message only when both exist. Spacing before the
      // buttons is added only when there is text.
      Height = Insets.topBottom +
               titleLabel.Height +
               (IsTitle && IsMessage ? 20f : 0f) +
               messageLabel.Height +
               (IsTitle || IsMessage ? Spacing : 0f) +
               (buttons.Count > 0 ? buttons.Max(button => button.Height) : 0f);

      if (imageView.Hidden) return;

      // The image is kept only if more than 100 units remain under the 615 cap after the content
      // and one Spacing. For example, content of 450 with a Spacing of 20 leaves 145, so the image
      // stays. It is trimmed to the inner width by a 4:3 height, and its height plus Spacing is
      // added.
      if (DefaultMaxHeight - Height - Spacing <= 100f) {
        imageView.Hidden = true;
      } else {
        var optimalWidth = Width - Insets.leftRight;
        imageView.TrimSize(optimalWidth, optimalWidth * 3f / 4f, true);
        Height += imageView.Height + Spacing;
      }
    }

    protected override void LayoutChildren() {
      base.LayoutChildren();
      imageView.CenterX = Width / 2f;

      if (IsImage) {
        imageView.Top = Insets.top;
        titleLabel.Top     = imageView.Bottom + Spacing;
      }
      else titleLabel.Top = Insets.top;

      titleLabel.Left     = Insets.left;
      messageLabel.Left   = Insets.left;
      messageLabel.Top    = titleLabel.Bottom + (titleLabel.Height > 0f ? 20f : 0f);

      if (buttons.Count <= 0) return;
      // With two buttons, the first sits at the left inset and the last at the right edge. A
      // single button is right-aligned.
      if (buttons.Count == 2) buttons[0].Left = Insets.left;
      buttons[buttons.Count - 1].Right = Width - Insets.right;
      buttons.ForEach(button => button.Top = messageLabel.Bottom + (messageLabel.Height > 0f ? Spacing : 0f));
    }

    public override void SetNavigation(UINavigation navigation) {
      navigation.Deselect();
      navigation.Clear();
      var closeNode  = navigation.Add(closeButton.ButtonComponent);
      // The first node is the rightmost button (index 1 when there are two), and the second node
      // is the left one.
      var firstNode  = buttons.Count > 0                        ? navigation.Add(buttons[buttons.Count > 1 ? 1 : 0].ButtonComponent, null, true) : null;
      var secondNode = buttons.Count > 1 ? navigation.Add(buttons[0].ButtonComponent, null, true) : null;
      // Focus starts on close. Up and Down move between close and the buttons. Left and Right
      // cross the button row, and Left from close goes to the left button.
      navigation.Default = closeNode;

      closeNode.Down(firstNode);
      if (firstNode != null)
        closeNode.Up(firstNode);

      firstNode?.Down(closeNode)
               ?.Up(closeNode);

      if (secondNode != null)
        closeNode.Left(secondNode);
      secondNode?.Down(closeNode)
                ?.Up(closeNode)
                ?.Right(firstNode);
      if (secondNode != null)
        firstNode?.Left(secondNode);

      navigation.UpdateTopology();
    }

  }
}
