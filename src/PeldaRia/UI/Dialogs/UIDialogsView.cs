using System.Collections.Generic;

namespace PeldaRia.UI.Dialogs
{
    /// <summary>
    /// Holds the dialogs a screen shows: ShowDialog puts a dialog in this view, centred and above
    /// the dialogs shown before; HideDialog takes it out and destroys it.
    /// </summary>
    public class UIDialogsView : UIView
    {
        private readonly List<UIDialog> dialogs = new List<UIDialog>();

        public void ShowDialog(UIDialog dialog)
        {
            if (!dialogs.Contains(dialog))
            {
                dialogs.Add(dialog);
            }
            dialog.Parent = transform;
            dialog.SetAsLastSibling();
            dialog.Active = true;
            dialog.Layout();
            NeedsLayoutChildren = true;
        }

        public void HideDialog(UIDialog dialog)
        {
            if (dialog == null || !dialogs.Remove(dialog))
            {
                return;
            }
            dialog.Active = false;
            Destroy(dialog.gameObject);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            foreach (UIDialog dialog in dialogs)
            {
                dialog.Layout();
            }
        }
    }
}
