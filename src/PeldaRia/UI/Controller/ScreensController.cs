using System.Collections.Generic;
using Caliburn.Micro;
using UnityEngine;

namespace PeldaRia.UI.Controller
{
    /// <summary>
    /// The stack of screens: a component on a full-size object of the canvas. A pushed screen is
    /// put under it, stretched over its rectangle and laid out at once (its controller starts on a
    /// laid-out screen), and comes on top; the screens it covers are deactivated (an Overlay
    /// screen leaves the one below shown). The top screen's controller is
    /// told OnAppear and OnFocus(true), and a <see cref="ScreenAppearedMessage"/> is published, in
    /// the LateUpdate after the controller's Start has run. The screen that loses the top gets
    /// OnFocus(false); a closed screen's controller gets OnClose and the screen is destroyed.
    /// Escape goes to the first active IEscapeHandler of the top screen that blocks it, else to the
    /// top screen's OnEscape.
    /// </summary>
    public class ScreensController : MonoBehaviourWithLog
    {
        private readonly List<UIScreen> screens = new List<UIScreen>();

        private IEventAggregator messenger;

        private UIScreen appearing;

        private bool appearingPushed;

        /// <summary>
        /// The screens from the bottom to the top (a copy).
        /// </summary>
        public List<UIScreen> Screens => new List<UIScreen>(screens);

        public UIScreen Top => screens.Count > 0 ? screens[screens.Count - 1] : null;

        public void Push(UIScreen screen)
        {
            UIScreen below = Top;
            screen.ScreensController = this;
            screen.Parent = transform;
            screen.SetAsLastSibling();
            Fit(screen);
            screen.LayoutChildrenIfNeeded();
            screens.Add(screen);
            if (below != null && below != appearing)
            {
                below.GetController()?.OnFocus(false);
            }
            UpdateActiveScreens();
            appearing = screen;
            appearingPushed = true;
        }

        public void Pop()
        {
            if (Top != null)
            {
                Remove(Top);
            }
        }

        /// <summary>
        /// Closes the screens above screen, so that it is on top.
        /// </summary>
        public void PopTo(UIScreen screen)
        {
            if (!screens.Contains(screen))
            {
                return;
            }
            while (Top != screen)
            {
                Pop();
            }
        }

        public void PopToFirst()
        {
            while (screens.Count > 1)
            {
                Pop();
            }
        }

        public void Clear()
        {
            while (screens.Count > 0)
            {
                Pop();
            }
        }

        internal void Remove(UIScreen screen)
        {
            int index = screens.IndexOf(screen);
            if (index < 0)
            {
                return;
            }
            bool wasTop = index == screens.Count - 1;
            screens.RemoveAt(index);
            screen.ScreensController = null;
            if (appearing == screen)
            {
                appearing = null;
            }
            ScreenController controller = screen.GetController();
            if (controller != null)
            {
                if (wasTop)
                {
                    controller.OnFocus(false);
                }
                controller.OnClose();
            }
            screen.Active = false;
            Destroy(screen.gameObject);
            UpdateActiveScreens();
            if (wasTop && Top != null)
            {
                appearing = Top;
                // A screen covered before it ever started appears for the first time, as pushed.
                appearingPushed = Top.GetController()?.Started == false;
            }
        }

        private void Awake()
        {
            messenger = IoC.Get<IEventAggregator>();
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape) && Top != null)
            {
                Escape(Top);
            }
        }

        private void LateUpdate()
        {
            foreach (UIScreen shown in screens)
            {
                Fit(shown);
            }
            if (appearing == null)
            {
                return;
            }
            UIScreen screen = appearing;
            ScreenController controller = screen.GetController();
            if (controller != null && !controller.Started)
            {
                return;
            }
            appearing = null;
            if (controller != null)
            {
                controller.OnAppear(appearingPushed);
                controller.OnFocus(true);
            }
            messenger.PublishOnCurrentThread(new ScreenAppearedMessage(screen, appearingPushed));
        }

        private static void Escape(UIScreen screen)
        {
            foreach (MonoBehaviour behaviour in screen.GetComponentsInChildren<MonoBehaviour>())
            {
                if (behaviour is IEscapeHandler handler && behaviour.isActiveAndEnabled && handler.BlockEscape)
                {
                    handler.OnEscape();
                    return;
                }
            }
            screen.OnEscape();
        }

        // The top screen and the screens seen through Overlay screens above them are active, the
        // rest are deactivated, except those that keep active.
        private void UpdateActiveScreens()
        {
            bool shown = true;
            for (int i = screens.Count - 1; i >= 0; i--)
            {
                screens[i].Active = shown || screens[i].KeepActive;
                shown = shown && screens[i].Style == ScreenStyle.Overlay;
            }
        }

        private void Fit(UIScreen screen)
        {
            RectTransform rect = transform as RectTransform;
            if (rect == null)
            {
                return;
            }
            screen.Size = rect.rect.size;
            screen.Position = Vector2.zero;
        }
    }
}
