/*
 * Dialog shown when there is not enough space for a video download, offering Cancel as the blue
 * main button and Manage as the orange right one. BlockEscape and Modal are set after the base
 * setup. The layout is fixed at 368 by 167, with a 108-high title whose width is the dialog Width
 * less 20.
 */
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Video {
    public class FreeSpaceVideoDownloadDialog : TwoButtonDialog {
        private const int TitleHeight = 108;
        private const int DialogHeight = 167;

        protected override void Initialize() {
            base.Initialize();
            BlockEscape = true;
            Modal = true;
        }
        
        protected override UIButton CreateMainButton(Transform parent) {
            return ButtonFactory.CreateBlue(parent, I18n.General.Get("cancelButton"));
        }
        
        protected override UIButton CreateRightButton(Transform parent) {
            return ButtonFactory.CreateOrange(parent, I18n.General.Get("manageButton"));
        }
        
        protected override string GetDialogTitle() {
            return I18n.Other.Get("videoNotEnoughSpaceDialogText");
        }

        protected override Vector2 GetDialogSize() {
            return new Vector2(368, DialogHeight);
        }
        
        protected override Vector2 GetDialogTitleSize() {
            return new Vector2(Width - 20, TitleHeight);
        }
    }
}
