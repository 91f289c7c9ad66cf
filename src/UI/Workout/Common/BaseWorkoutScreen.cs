using System;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Workout.Common.LoadingIndicator;
using Sydenor.UI.Workout.Common.TopBar;
using UnityEngine;

namespace Sydenor.UI.Workout.Common
{
    /// <summary>
    /// Base of the workout-style screens: the top bar across the top, a loading indicator over the
    /// content while loading, and sizes given for a 1920 wide reference screen.
    /// </summary>
    public class BaseWorkoutScreen : BaseScreen
    {
        public const string BackButtonPath = "Images/Workouts/Icons/icon-back";

        private const float ReferenceWidth = 1920f;

        private const float LoadingIndicatorSize = 252f;

        protected TopBarView topBar;

        /// <summary>
        /// The shown loading indicator, null while none is shown.
        /// </summary>
        protected LoadingIndicatorView loadingIndicatorView;

        /// <summary>
        /// The screen's dialogs, above everything else of the screen.
        /// </summary>
        private UIDialogsView dialogsView;

        public virtual BreadCrumbNavigationMode BreadCrumbNavigationMode => BreadCrumbNavigationMode.Full;

        /// <summary>
        /// The scroll view the screen's content scrolls in, null when it has none.
        /// </summary>
        public virtual UIScrollView GetMainScrollView()
        {
            return null;
        }

        public virtual void ShowLoadingIndicator(string message = null, Action cancelAction = null)
        {
            if (loadingIndicatorView == null)
            {
                loadingIndicatorView = Create<LoadingIndicatorView>(transform, "loadingIndicatorView");
            }
            loadingIndicatorView.SetMessage(message);
            loadingIndicatorView.SetCancelAction(cancelAction);
            NeedsLayoutChildren = true;
        }

        public virtual void HideLoadingIndicator()
        {
            if (loadingIndicatorView != null)
            {
                Destroy(loadingIndicatorView.gameObject);
                loadingIndicatorView = null;
            }
        }

        /// <summary>
        /// The small activity indicator of the top bar, for work that goes on behind the content.
        /// </summary>
        public void ShowActivityIndicator()
        {
            topBar.ShowActivityIndicator();
        }

        public void HideActivityIndicator()
        {
            topBar.HideActivityIndicator();
        }

        protected void ShowDialog(UIDialog dialog)
        {
            dialogsView.SetAsLastSibling();
            dialogsView.ShowDialog(dialog);
        }

        protected void HideDialog(UIDialog dialog)
        {
            dialogsView.HideDialog(dialog);
        }

        public void SetLoadingIndicatorMessage(string message)
        {
            loadingIndicatorView?.SetMessage(message);
        }

        /// <summary>
        /// A width given for the reference screen, scaled to this screen's width.
        /// </summary>
        protected float FromReferenceWidth(float referenceWidth)
        {
            return referenceWidth * Width / ReferenceWidth;
        }

        protected override void Initialize()
        {
            base.Initialize();
            topBar = Create<TopBarView>(transform, "topBar");
            dialogsView = Create<UIDialogsView>(transform, "dialogsView");
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            topBar.Size = new Vector2(Width, TopBarView.DefaultHeight);
            topBar.Position = Vector2.zero;
            if (loadingIndicatorView != null)
            {
                loadingIndicatorView.SetAsLastSibling();
                loadingIndicatorView.Size = new Vector2(Width, LoadingIndicatorSize * 2f);
                loadingIndicatorView.Center = new Vector2(Width / 2f, (topBar.Bottom + Height) / 2f);
            }
            dialogsView.SetAsLastSibling();
            dialogsView.Size = Size;
            dialogsView.Position = Vector2.zero;
        }
    }
}
