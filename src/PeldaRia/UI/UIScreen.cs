using PeldaRia.UI.Controller;
using PeldaRia.UI.Dialogs;
using PeldaRia.UI.Util;
using UnityEngine;

namespace PeldaRia.UI
{
    /// <summary>
    /// A whole screen of the UI: a view that ScreensController stretches over its own rectangle when
    /// the screen is pushed. Its ScreenController (if any) is a component on the same object.
    /// Escape goes to <see cref="OnEscape"/>, which closes the screen when CloseOnEscape is set.
    /// Each screen has its own Canvas: disabling it hides the whole screen.
    /// </summary>
    public class UIScreen : UIView
    {
        /// <summary>
        /// The platform whose screen types CreateScreen picks when running in the editor.
        /// </summary>
        public static PlatformType EditorPlatformType { get; set; } = PlatformType.Desktop;

        public ScreenStyle Style { get; set; }

        public bool CloseOnEscape { get; set; }

        // A screen that stays active while other screens cover it (e.g. a running training).
        public bool KeepActive { get; set; }

        /// <summary>
        /// The stack this screen is on, null before it is pushed and after it is closed.
        /// </summary>
        public ScreensController ScreensController { get; internal set; }

        private UIDialogsView dialogsView;

        public bool IsOnTop => ScreensController != null && ScreensController.Top == this;

        /// <summary>
        /// Makes a screen of type T (see UIRect.Create).
        /// </summary>
        public static T CreateScreen<T>() where T : UIScreen
        {
            return Create<T>(null, typeof(T).Name);
        }

        /// <summary>
        /// Makes the screen type of the platform the app runs on: TDesktop, TMobile or TAppleTv.
        /// </summary>
        public static TBase CreateScreen<TBase, TDesktop, TMobile, TAppleTv>()
            where TBase : UIScreen
            where TDesktop : TBase
            where TMobile : TBase
            where TAppleTv : TBase
        {
            PlatformType platform = Application.isEditor ? EditorPlatformType : UIScreenUtil.Platform();
            switch (platform)
            {
                case PlatformType.Mobile:
                    return CreateScreen<TMobile>();
                case PlatformType.TvOS:
                    return CreateScreen<TAppleTv>();
                default:
                    return CreateScreen<TDesktop>();
            }
        }

        /// <summary>
        /// Shows dialog above everything else of the screen, in a dialogs view made on first use.
        /// </summary>
        protected void ShowDialog(UIDialog dialog)
        {
            if (dialogsView == null)
            {
                dialogsView = Create<UIDialogsView>(transform, "dialogsView");
                dialogsView.Size = Size;
            }
            dialogsView.SetAsLastSibling();
            dialogsView.ShowDialog(dialog);
        }

        protected void HideDialog(UIDialog dialog)
        {
            if (dialogsView != null)
            {
                dialogsView.HideDialog(dialog);
            }
        }

        public ScreenController GetController()
        {
            return GetComponent<ScreenController>();
        }

        public T GetController<T>() where T : ScreenController
        {
            return GetComponent<T>();
        }

        /// <summary>
        /// Takes the screen off its stack (the screen below gets the focus when this one was on top)
        /// and destroys it; a screen on no stack is just destroyed.
        /// </summary>
        public virtual void Close()
        {
            if (ScreensController != null)
            {
                ScreensController.Remove(this);
            }
            else if (!IsDestroyed())
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// The Escape (back) key while this screen is on top.
        /// </summary>
        public virtual void OnEscape()
        {
            if (CloseOnEscape)
            {
                Close();
            }
        }
    }
}
