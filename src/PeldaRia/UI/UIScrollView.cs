using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    /// <summary>
    /// A view that shows part of a larger Content through its Viewport (the view's whole rectangle)
    /// and scrolls it. The Content's position in the Viewport is the scroll position:
    /// ContentOffsetX/Y = -Content.Left/-Content.Top, 0 at the start. The engine's ScrollRect on
    /// the view's object mirrors it as normalizedPosition (x 0 = left, y 1 = top; 0 on an axis where
    /// the content fits): setting that moves the Content, and moving the Content (by the offsets,
    /// ScrollTo*, or by setting Content's position) sets it, raising OnValueChanged. Each frame
    /// (LateUpdate) the Content is kept within its scroll range on the scrolling axes (Horizontal,
    /// Vertical) and the scroll bars follow. The bars lie on the right and bottom edges, over the
    /// Viewport; callers may destroy them.
    /// </summary>
    public class UIScrollView : UIView
    {
        private const float ScrollDuration = 0.3f;

        private const float DefaultScrollbarThickness = 10f;

        private Vector2 lastContentPosition;

        private Vector2 lastContentSize;

        private Vector2 lastViewportSize;

        private bool syncing;

        private bool contentMoved;

        private bool scrolling;

        private Coroutine scrollAnimation;

        public ScrollRect ScrollRectComponent { get; private set; }

        public UIView Viewport { get; private set; }

        public UIRect Content { get; private set; }

        public UIScrollBar VerticalScrollBar { get; private set; }

        public UIScrollBar HorizontalScrollBar { get; private set; }

        /// <summary>
        /// Raised with the normalized position whenever the content moves or the scroll range
        /// changes.
        /// </summary>
        public ScrollRect.ScrollRectEvent OnValueChanged => ScrollRectComponent.onValueChanged;

        public virtual bool Horizontal
        {
            get => ScrollRectComponent.horizontal;
            set => ScrollRectComponent.horizontal = value;
        }

        public virtual bool Vertical
        {
            get => ScrollRectComponent.vertical;
            set => ScrollRectComponent.vertical = value;
        }

        public float ContentOffsetX
        {
            get => -Content.Left;
            set
            {
                Content.Left = -value;
                SyncScrollPosition();
            }
        }

        public float ContentOffsetY
        {
            get => -Content.Top;
            set
            {
                Content.Top = -value;
                SyncScrollPosition();
            }
        }

        /// <summary>
        /// The largest offsets: how far the content reaches past the Viewport (0 where it fits).
        /// </summary>
        public Vector2 MaxContentOffset => new Vector2(
            Mathf.Max(0f, Content.Width - Viewport.Width),
            Mathf.Max(0f, Content.Height - Viewport.Height));

        public void SetScrollbarThickness(float thickness)
        {
            if (VerticalScrollBar != null)
            {
                VerticalScrollBar.Width = thickness;
            }
            if (HorizontalScrollBar != null)
            {
                HorizontalScrollBar.Height = thickness;
            }
            NeedsLayoutChildren = true;
        }

        public void ScrollToTop(bool animated = true)
        {
            ScrollTo(new Vector2(ContentOffsetX, 0f), animated);
        }

        public void ScrollToBottom()
        {
            ScrollTo(new Vector2(ContentOffsetX, MaxContentOffset.y), true);
        }

        /// <summary>
        /// Moves the content to the given offsets (kept within the scroll range), over a short
        /// time when animated.
        /// </summary>
        public void ScrollTo(Vector2 offset, bool animated)
        {
            Vector2 max = MaxContentOffset;
            Vector2 to = new Vector2(Mathf.Clamp(offset.x, 0f, max.x), Mathf.Clamp(offset.y, 0f, max.y));
            StopScrollAnimation();
            Vector2 from = new Vector2(ContentOffsetX, ContentOffsetY);
            scrolling = true;
            scrollAnimation = Animate(animated ? ScrollDuration : 0f, t =>
            {
                Content.Position = -(from + (to - from) * t);
                SyncScrollPosition();
            }, () =>
            {
                scrolling = false;
                scrollAnimation = null;
            });
        }

        /// <summary>
        /// Whether a ScrollTo is moving the content.
        /// </summary>
        protected bool IsScrolling => scrolling;

        protected void StopScrollAnimation()
        {
            if (scrollAnimation != null)
            {
                StopCoroutine(scrollAnimation);
                scrollAnimation = null;
            }
            scrolling = false;
        }

        /// <summary>
        /// Called after the content has moved or the scroll range has changed.
        /// </summary>
        protected virtual void OnContentScrolled()
        {
        }

        protected override void Awake()
        {
            base.Awake();
            ScrollRectComponent = gameObject.AddComponent<ScrollRect>();
            ScrollRectComponent.onValueChanged.AddListener(OnScrollRectValueChanged);
        }

        protected override void Initialize()
        {
            base.Initialize();
            Viewport = Create<UIView>(transform, "Viewport");
            Viewport.MaskChildren = true;
            Content = Create<UIRect>(Viewport.transform, "Content");
            ScrollRectComponent.content = Content.RectTransform;
            VerticalScrollBar = Create<UIScrollBar>(transform, "VerticalScrollBar");
            VerticalScrollBar.Size = new Vector2(DefaultScrollbarThickness, 0f);
            HorizontalScrollBar = Create<UIScrollBar>(transform, "HorizontalScrollBar");
            HorizontalScrollBar.Size = new Vector2(0f, DefaultScrollbarThickness);
            // The ScrollRect starts at the content's place, so a listener hears only later moves.
            SyncScrollPosition();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            Viewport.Size = Size;
            Viewport.Position = Vector2.zero;
            if (VerticalScrollBar != null)
            {
                VerticalScrollBar.Height = Height;
                VerticalScrollBar.Position = new Vector2(Width - VerticalScrollBar.Width, 0f);
            }
            if (HorizontalScrollBar != null)
            {
                HorizontalScrollBar.Width = Width;
                HorizontalScrollBar.Position = new Vector2(0f, Height - HorizontalScrollBar.Height);
            }
            UpdateScrollBars();
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();
            if (Content == null)
            {
                return;
            }
            if (Content.Position != lastContentPosition || Content.Size != lastContentSize || Viewport.Size != lastViewportSize)
            {
                ClampContent();
                SyncScrollPosition();
            }
        }

        /// <summary>
        /// Sets the ScrollRect's normalized position from the content's place and tells the
        /// subclass and the bars when something changed.
        /// </summary>
        protected void SyncScrollPosition()
        {
            Vector2 max = MaxContentOffset;
            Vector2 normalized = new Vector2(
                max.x > 0f ? ContentOffsetX / max.x : 0f,
                max.y > 0f ? 1f - ContentOffsetY / max.y : 0f);
            contentMoved = false;
            syncing = true;
            try
            {
                ScrollRectComponent.normalizedPosition = normalized;
            }
            finally
            {
                syncing = false;
            }
            if (!contentMoved && (Content.Position != lastContentPosition || Content.Size != lastContentSize || Viewport.Size != lastViewportSize))
            {
                ContentMoved();
            }
        }

        private void OnScrollRectValueChanged(Vector2 normalized)
        {
            if (!syncing)
            {
                StopScrollAnimation();
                Vector2 max = MaxContentOffset;
                Vector2 position = Content.Position;
                if (Horizontal)
                {
                    position.x = -Mathf.Clamp01(normalized.x) * max.x;
                }
                if (Vertical)
                {
                    position.y = -(1f - Mathf.Clamp01(normalized.y)) * max.y;
                }
                Content.Position = position;
            }
            ContentMoved();
        }

        private void ContentMoved()
        {
            contentMoved = true;
            lastContentPosition = Content.Position;
            lastContentSize = Content.Size;
            lastViewportSize = Viewport.Size;
            UpdateScrollBars();
            OnContentScrolled();
        }

        // Keeps the content within its scroll range on the axes that scroll.
        private void ClampContent()
        {
            Vector2 max = MaxContentOffset;
            if (Horizontal)
            {
                Content.Left = -Mathf.Clamp(ContentOffsetX, 0f, max.x);
            }
            if (Vertical)
            {
                Content.Top = -Mathf.Clamp(ContentOffsetY, 0f, max.y);
            }
        }

        private void UpdateScrollBars()
        {
            if (Content == null)
            {
                return;
            }
            Vector2 max = MaxContentOffset;
            if (VerticalScrollBar != null)
            {
                VerticalScrollBar.SetHandle(max.y > 0f ? ContentOffsetY / max.y : 0f, Content.Height > 0f ? Viewport.Height / Content.Height : 1f);
            }
            if (HorizontalScrollBar != null)
            {
                HorizontalScrollBar.SetHandle(max.x > 0f ? ContentOffsetX / max.x : 0f, Content.Width > 0f ? Viewport.Width / Content.Width : 1f);
            }
        }
    }
}
