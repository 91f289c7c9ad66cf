/*
 * Shows a hardware-info view as a modal overlay: a half-black backdrop sized to the enclosing
 * UIScreen, a centred container 70% wide and 50% tall, and a close button that hides the whole
 * overlay. Assigning InfoView reparents the given view into the container and requests layout,
 * which then insets it by margin on every side, sets font size 20 and unhides it. Initialize must
 * have run before InfoView is set, since the setter uses the container.
 */
using PeldaRia.UI;
using UnityEngine;
using Sydenor.UI.Factories;

namespace Sydenor.UI.Device.PlatformSpecific {

    public class HWInfoDialog : UIView {


        private HWInfoView infoDialog;
        private UIView infoDialogContainer;

        public HWInfoView InfoView {
            get => infoDialog;
            set {
                this.infoDialog = value;
                this.infoDialog.transform.SetParent(this.infoDialogContainer.transform);

                NeedsLayoutChildren = true;
            }
        }

        public UIButton CloseButton {
            get; private set;
        }

        /// <summary>
        /// Inset on each side of the container. Example: a 700 by 400 container yields a 640 by 340
        /// info view at position (30, 30).
        /// </summary>
        public const int margin = 30;

        protected override void Initialize() {
            base.Initialize();

            BackgroundColor = Colors.Black50;

            infoDialogContainer = UIRect.Create<UIView>(transform, "infoDialogContainer");
            infoDialogContainer.SetCornerRadius(16f);
            infoDialogContainer.BackgroundColor = Colors.Yellow;

            CloseButton = ButtonFactory.Create(infoDialogContainer.transform, null, null, ButtonSize.Plain, ButtonStyle.Round);
            CloseButton.name = "CloseButton";
            CloseButton.Size = new Vector2(48, 48);
            CloseButton.Image.Size = new Vector2(25, 25);
            CloseButton.Icon = Resources.Load<Sprite>("Images/Common/closeOverlay");
            CloseButton.BackgroundColor = Colors.Clear;
            CloseButton.OnClick.AddListener((() => {
                Hidden = true;
                return;
            }));
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            Size = GetComponentInParent<UIScreen>().Size;
            Layout(0, 0, 0, 0);

            infoDialogContainer.Size = new Vector2(Width * 0.7f, Height * 0.5f);
            infoDialogContainer.Layout();

            CloseButton.Layout(1, 0, 1, 0, 0, 24, 30);

            if (infoDialog) {
                infoDialog.Size = infoDialogContainer.Size - Vector2.one * margin * 2;
                infoDialog.Position = Vector2.one * margin;
                infoDialog.SetFontSize(20);
                infoDialog.RaycastTarget = false;
                infoDialog.Hidden = false;
            }
        }
    }
}
