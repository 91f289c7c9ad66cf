/*
 * Confirmation dialog for cancelling a video download, built on TwoButtonDialog with No as the
 * blue main button and Yes as the orange right button. BlockEscape is set after the base
 * initialization, so it overrides whatever the base set.
 */
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Video {
    public class CancelVideoDownloadDialog : TwoButtonDialog {
        
        protected override void Initialize() {
            base.Initialize();
            BlockEscape = true;
        }
        
        protected override UIButton CreateMainButton(Transform parent) {
            return ButtonFactory.CreateBlue(parent, I18n.General.Get("noButton"));
        }
        
        protected override UIButton CreateRightButton(Transform parent) {
            return ButtonFactory.CreateOrange(parent, I18n.General.Get("yesButton"));
        }
        
        protected override string GetDialogTitle() {
            return I18n.Other.Get("videoCancelDownloadDialogTitle");
        }
    }
}
