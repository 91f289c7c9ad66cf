using System;
using Caliburn.Micro;
using PeldaRia.UI.Dialogs;
using Sydenor.Backend.Device;
using Sydenor.UI.Common.Navigation;
using UnityEngine;

namespace PeldaRia.UI
{
    /// <summary>
    /// A dialog of a <see cref="DialogsView"/>, made by DialogsView.ShowDialog&lt;T&gt;(): its size is
    /// GetDialogSize(), its main button is made by CreateMainButton (none by default) and the
    /// subclass runs MainButtonClickAction on its click. Modal dialogs are light, the others dark;
    /// SetDialogColors applies that and runs again when Modal changes. Escape hides the dialog when
    /// the screen passes it on (BlockEscape set).
    /// </summary>
    public class BaseDialog : UIDialog, IEscapeHandler
    {
        private static readonly Color DarkBackground = new Color(0f, 0f, 0f, 0.9f);

        private bool modal;

        public UIButton MainButton { get; protected set; }

        public Action MainButtonClickAction { get; set; }

        public bool BlockEscape { get; set; }

        protected IDeviceEnvironment EnvironmentSettings => IoC.Get<IDeviceEnvironment>();

        public bool Modal
        {
            get => modal;
            set
            {
                modal = value;
                SetDialogColors();
            }
        }

        /// <summary>
        /// Whether no other dialog of the same DialogsView is shown above this one.
        /// </summary>
        public bool IsOnTop()
        {
            DialogsView dialogsView = GetComponentInParent<DialogsView>();
            return dialogsView == null || dialogsView.GetDialog() == this;
        }

        /// <summary>
        /// Takes the dialog out of the view that shows it and destroys it.
        /// </summary>
        public void Hide()
        {
            DialogsView dialogsView = GetComponentInParent<DialogsView>();
            UIDialogsView uiDialogsView = GetComponentInParent<UIDialogsView>();
            if (dialogsView != null)
            {
                dialogsView.HideDialog(this);
            }
            else if (uiDialogsView != null)
            {
                uiDialogsView.HideDialog(this);
            }
            else if (!IsDestroyed())
            {
                Destroy(gameObject);
            }
        }

        public override void OnEscape()
        {
            Hide();
        }

        /// <summary>
        /// Makes the dialog's buttons the whole focus graph: one row, left to right, focus starting
        /// on the first.
        /// </summary>
        public void UpdateNavigation(UINavigation navigation)
        {
            navigation.Deselect();
            navigation.Clear();
            Node previous = null;
            foreach (UIButton button in buttons)
            {
                Node node = navigation.Add(button.ButtonComponent);
                if (previous == null)
                {
                    navigation.Default = node;
                }
                else
                {
                    previous.Right(node);
                    node.Left(previous);
                }
                previous = node;
            }
            navigation.UpdateTopology();
        }

        protected override void Initialize()
        {
            base.Initialize();
            Size = GetDialogSize();
            SetDialogColors();
        }

        protected virtual UIButton CreateMainButton(Transform parent)
        {
            return null;
        }

        protected virtual Vector2 GetDialogSize()
        {
            return new Vector2(400f, 200f);
        }

        protected virtual void SetDialogColors()
        {
            BackgroundColor = Modal ? Color.white : DarkBackground;
        }
    }
}
