using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace PeldaRia.UI.PageView
{
    /// <summary>
    /// A scroll view that shows one page at a time. Pages are views placed side by side in the
    /// Content (one below the other when Horizontal is false), each sized to the view. CurrentPage
    /// is the page shown: ShowPage and ShowNextPage/ShowPreviousPage make their page current at
    /// once and then move to it (the next and previous ones over a short time, while IsStill is
    /// false); when the content is moved otherwise, the page it stops exactly on becomes current,
    /// and CurrentPage is -1 while it lies between pages (or when there are no pages).
    /// OnCurrentPageChanged is raised with each new current page (not with -1); adding the first
    /// page makes it current without raising it.
    /// </summary>
    public class UIPageView : UIScrollView
    {
        private readonly List<UIRect> pages = new List<UIRect>();

        private int currentPage = -1;

        public UnityEvent<int> OnCurrentPageChanged { get; } = new UnityEvent<int>();

        public int PageCount => pages.Count;

        public int CurrentPage => currentPage;

        /// <summary>
        /// False while the view moves to a page.
        /// </summary>
        public bool IsStill => !IsScrolling;

        /// <summary>
        /// The paging direction: true side by side, false one below the other.
        /// </summary>
        public override bool Horizontal
        {
            get => base.Horizontal;
            set
            {
                base.Horizontal = value;
                base.Vertical = !value;
                NeedsLayoutChildren = true;
            }
        }

        public void AddPage(UIRect page)
        {
            if (page.transform.parent != Content.transform)
            {
                page.Parent = Content.transform;
            }
            pages.Add(page);
            if (currentPage == -1)
            {
                currentPage = 0;
            }
            LayoutChildren();
        }

        /// <summary>
        /// Takes the page out, destroying it or only detaching it (it keeps no parent); the current
        /// page index stays unless it is past the last page.
        /// </summary>
        public void RemovePage(int index, bool destroy = false)
        {
            if (index < 0 || index >= pages.Count)
            {
                return;
            }
            UIRect page = pages[index];
            pages.RemoveAt(index);
            Discard(page, destroy);
            if (pages.Count == 0)
            {
                currentPage = -1;
            }
            else if (currentPage >= pages.Count)
            {
                SetCurrentPage(pages.Count - 1);
            }
            LayoutChildren();
        }

        public void RemoveAllPages(bool destroy = false)
        {
            foreach (UIRect page in pages)
            {
                Discard(page, destroy);
            }
            pages.Clear();
            currentPage = -1;
            LayoutChildren();
        }

        /// <summary>
        /// The page at index, or null when there is none.
        /// </summary>
        public UIRect GetPage(int index)
        {
            return index >= 0 && index < pages.Count ? pages[index] : null;
        }

        /// <summary>
        /// The current page; between pages, the one nearest.
        /// </summary>
        public UIRect GetCurrentPage()
        {
            return GetPage(currentPage != -1 ? currentPage : NearestPage());
        }

        public void ShowPage(int index, bool animated = false)
        {
            if (index < 0 || index >= pages.Count)
            {
                return;
            }
            SetCurrentPage(index);
            ScrollTo(PageOffset(index), animated);
        }

        public void ShowNextPage()
        {
            ShowPage((currentPage != -1 ? currentPage : NearestPage()) + 1, true);
        }

        public void ShowPreviousPage()
        {
            ShowPage((currentPage != -1 ? currentPage : NearestPage()) - 1, true);
        }

        protected override void Initialize()
        {
            base.Initialize();
            Horizontal = true;
            VerticalScrollBar.Active = false;
            HorizontalScrollBar.Active = false;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            Vector2 size = Viewport.Size;
            Content.Size = Horizontal ? new Vector2(size.x * pages.Count, size.y) : new Vector2(size.x, size.y * pages.Count);
            for (int i = 0; i < pages.Count; i++)
            {
                pages[i].Size = size;
                pages[i].Position = Horizontal ? new Vector2(size.x * i, 0f) : new Vector2(0f, size.y * i);
            }
            if (currentPage != -1)
            {
                ScrollTo(PageOffset(currentPage), false);
            }
        }

        protected override void OnContentScrolled()
        {
            base.OnContentScrolled();
            if (IsScrolling || pages.Count == 0)
            {
                return;
            }
            float pageSize = Horizontal ? Viewport.Width : Viewport.Height;
            if (pageSize <= 0f)
            {
                return;
            }
            float at = (Horizontal ? ContentOffsetX : ContentOffsetY) / pageSize;
            int nearest = Mathf.RoundToInt(at);
            SetCurrentPage(Mathf.Abs(at - nearest) < 0.001f && nearest >= 0 && nearest < pages.Count ? nearest : -1);
        }

        private Vector2 PageOffset(int index)
        {
            return Horizontal ? new Vector2(Viewport.Width * index, ContentOffsetY) : new Vector2(ContentOffsetX, Viewport.Height * index);
        }

        private int NearestPage()
        {
            float pageSize = Horizontal ? Viewport.Width : Viewport.Height;
            if (pages.Count == 0 || pageSize <= 0f)
            {
                return pages.Count > 0 ? 0 : -1;
            }
            return Mathf.Clamp(Mathf.RoundToInt((Horizontal ? ContentOffsetX : ContentOffsetY) / pageSize), 0, pages.Count - 1);
        }

        private void SetCurrentPage(int page)
        {
            if (page == currentPage)
            {
                return;
            }
            currentPage = page;
            if (page != -1)
            {
                OnCurrentPageChanged.Invoke(page);
            }
        }

        private static void Discard(UIRect page, bool destroy)
        {
            if (destroy)
            {
                page.Active = false;
                Destroy(page.gameObject);
            }
            else
            {
                page.Parent = null;
            }
        }
    }
}
