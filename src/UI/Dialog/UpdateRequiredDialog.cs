using PeldaRia.UI;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Dialog
{
    /// <summary>
    /// Tells that this version can no longer be used: the main button updates, the right one
    /// closes. Escape cannot dismiss it.
    /// </summary>
    public class UpdateRequiredDialog : TwoButtonDialog
    {
        protected override void Initialize()
        {
            base.Initialize();
            BlockEscape = true;
        }

        protected override UIButton CreateMainButton(Transform parent)
        {
            return ButtonFactory.CreateGreen(parent, I18n.Other.Get("updateButton"));
        }

        protected override UIButton CreateRightButton(Transform parent)
        {
            return ButtonFactory.CreateBlue(parent, I18n.General.Get("closeButton"));
        }

        protected override string GetDialogTitle()
        {
            return I18n.Other.Get("updateRequiredDialogTitle");
        }
    }
}
