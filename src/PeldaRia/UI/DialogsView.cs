using System;
using System.Collections.Generic;
using UnityEngine;

namespace PeldaRia.UI
{
    /// <summary>
    /// Holds the <see cref="BaseDialog"/>s of a screen (the screen sizes it): ShowDialog&lt;T&gt;()
    /// makes a dialog of type T in it, centred and above those shown before; hidden dialogs are
    /// destroyed. NumberOfDialogsChanged runs after each show and hide. CloseButton is shown while a
    /// dialog is displayed and AllowsCloseOfOverlay is set; its click hides the top dialog.
    /// </summary>
    public class DialogsView : UIView
    {
        private readonly List<BaseDialog> dialogs = new List<BaseDialog>();

        private bool allowsCloseOfOverlay;

        public Action NumberOfDialogsChanged { get; set; }

        public UIButton CloseButton { get; private set; }

        public bool AllowsCloseOfOverlay
        {
            get => allowsCloseOfOverlay;
            set
            {
                allowsCloseOfOverlay = value;
                UpdateCloseButton();
            }
        }

        public bool IsAnyDialogDisplayed => dialogs.Count > 0;

        public T ShowDialog<T>() where T : BaseDialog
        {
            T dialog = Create<T>(transform, typeof(T).Name);
            dialogs.Add(dialog);
            dialog.Layout();
            UpdateCloseButton();
            NeedsLayoutChildren = true;
            NumberOfDialogsChanged?.Invoke();
            return dialog;
        }

        public void HideDialog(BaseDialog dialog)
        {
            if (dialog == null || !dialogs.Remove(dialog))
            {
                return;
            }
            dialog.Active = false;
            Destroy(dialog.gameObject);
            UpdateCloseButton();
            NumberOfDialogsChanged?.Invoke();
        }

        /// <summary>
        /// Hides every displayed dialog of type T.
        /// </summary>
        public void HideDialog<T>() where T : BaseDialog
        {
            foreach (BaseDialog dialog in dialogs.ToArray())
            {
                if (dialog is T)
                {
                    HideDialog(dialog);
                }
            }
        }

        /// <summary>
        /// The top dialog, or null.
        /// </summary>
        public BaseDialog GetDialog()
        {
            return dialogs.Count > 0 ? dialogs[dialogs.Count - 1] : null;
        }

        /// <summary>
        /// The dialog at index, counted from the first shown.
        /// </summary>
        public BaseDialog GetDialog(int index)
        {
            return dialogs[index];
        }

        /// <summary>
        /// The top-most displayed dialog of type T, or null.
        /// </summary>
        public T GetDialog<T>() where T : BaseDialog
        {
            for (int i = dialogs.Count - 1; i >= 0; i--)
            {
                if (dialogs[i] is T dialog)
                {
                    return dialog;
                }
            }
            return null;
        }

        public int GetDialogsCount()
        {
            return dialogs.Count;
        }

        public bool IsDialogDisplayed<T>() where T : BaseDialog
        {
            return GetDialog<T>() != null;
        }

        protected override void Initialize()
        {
            base.Initialize();
            CloseButton = Create<UIButton>(transform, "CloseButton");
            CloseButton.Size = new Vector2(40f, 40f);
            CloseButton.OnClick.AddListener(() => HideDialog(GetDialog()));
            CloseButton.Active = false;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            foreach (BaseDialog dialog in dialogs)
            {
                dialog.Layout();
            }
            BaseDialog top = GetDialog();
            if (top != null)
            {
                CloseButton.Position = new Vector2(top.Right - CloseButton.Width, top.Top);
            }
        }

        private void UpdateCloseButton()
        {
            if (CloseButton == null)
            {
                return;
            }
            CloseButton.Active = allowsCloseOfOverlay && IsAnyDialogDisplayed;
            CloseButton.SetAsLastSibling();
            NeedsLayoutChildren = true;
        }
    }
}
