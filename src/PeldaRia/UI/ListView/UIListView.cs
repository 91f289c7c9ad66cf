using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace PeldaRia.UI.ListView
{
    /// <summary>
    /// A vertical scroll view of rows filled from a DataSource. The Content is as wide as the view
    /// and as high as all sections together; a section is its header (GetHeaderHeight high, its view
    /// from GetHeader, placed at the section's top and sized to the row width) followed by its rows
    /// (GetItemHeight each). Only the rows that lie within the view's rectangle have views: each
    /// time the content moves or the view is laid out, rows that left the sight are released
    /// (recycled under their RecycleId, see <see cref="GetRecycledItem"/>) before the rows that
    /// came into sight are asked for with GetItem, and OnVisibleItemsChanged is raised when the set
    /// of shown rows changed. ReloadData releases every row and asks for the headers, sizes and
    /// shown rows again; setting DataSource reloads at the next layout. Selection: a row chosen by a
    /// person (a click or a submit on it) becomes selected (the only one unless
    /// AllowsMultipleSelection) and OnItemSelected is raised with its section and row;
    /// SelectItem/DeselectAllItems change the selection from code without raising it. Every row
    /// whose selection changes is refreshed with the data source's UpdateItem. The selection is
    /// kept over reloads.
    /// </summary>
    public class UIListView : UIScrollView
    {
        private readonly Dictionary<ListViewPath, UIListViewItem> visibleItems = new Dictionary<ListViewPath, UIListViewItem>();

        private readonly Dictionary<string, List<UIListViewItem>> recycledItems = new Dictionary<string, List<UIListViewItem>>();

        // Rows taken from the pool while rows are being asked for; those not shown go back.
        private readonly List<UIListViewItem> lentItems = new List<UIListViewItem>();

        private readonly List<UIRect> headers = new List<UIRect>();

        private readonly List<bool> headersAutoDestroy = new List<bool>();

        private readonly HashSet<ListViewPath> selectedPaths = new HashSet<ListViewPath>();

        // Per section: its top, its header's height, and its rows' tops and heights.
        private float[] sectionTops = new float[0];

        private float[] headerHeights = new float[0];

        private float[][] rowTops = new float[0][];

        private float[][] rowHeights = new float[0][];

        private float contentHeight;

        private IListViewDataSource dataSource;

        private bool needsReload;

        private bool updatingItems;

        public IListViewDataSource DataSource
        {
            get => dataSource;
            set
            {
                dataSource = value;
                needsReload = true;
                NeedsLayoutChildren = true;
            }
        }

        public bool AllowsSelection { get; set; } = true;

        public bool AllowsMultipleSelection { get; set; }

        /// <summary>
        /// Raised with (section, row) when a person selects a row.
        /// </summary>
        public ListViewSelectionEvent OnItemSelected { get; } = new ListViewSelectionEvent();

        public UnityEvent OnVisibleItemsChanged { get; } = new UnityEvent();

        /// <summary>
        /// The rows that have views now, in the order shown.
        /// </summary>
        public UIListViewItem[] VisibleItems => visibleItems.OrderBy(pair => pair.Key).Select(pair => pair.Value).ToArray();

        /// <summary>
        /// Takes a released row of the given recycle id, active again, or null when there is none;
        /// the data source fills it and returns it from GetItem.
        /// </summary>
        public UIListViewItem GetRecycledItem(string recycleId)
        {
            if (recycleId == null || !recycledItems.TryGetValue(recycleId, out List<UIListViewItem> pool))
            {
                return null;
            }
            while (pool.Count > 0)
            {
                UIListViewItem item = pool[pool.Count - 1];
                pool.RemoveAt(pool.Count - 1);
                if (item != null)
                {
                    item.Active = true;
                    lentItems.Add(item);
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// The view of the row at path while it is shown, else null.
        /// </summary>
        public UIListViewItem GetVisibleItem(ListViewPath path)
        {
            return visibleItems.TryGetValue(path, out UIListViewItem item) ? item : null;
        }

        public bool IsItemSelected(ListViewPath path)
        {
            return selectedPaths.Contains(path);
        }

        public void SelectItem(ListViewPath path)
        {
            if (!AllowsMultipleSelection)
            {
                foreach (ListViewPath other in selectedPaths.Where(p => !p.Equals(path)).ToList())
                {
                    selectedPaths.Remove(other);
                    UpdateItem(other);
                }
            }
            if (selectedPaths.Add(path))
            {
                UpdateItem(path);
            }
        }

        public void DeselectAllItems()
        {
            List<ListViewPath> deselected = selectedPaths.ToList();
            selectedPaths.Clear();
            foreach (ListViewPath path in deselected)
            {
                UpdateItem(path);
            }
        }

        /// <summary>
        /// Has the data source refresh the row at path (UpdateItem).
        /// </summary>
        public void UpdateItem(ListViewPath path)
        {
            dataSource?.UpdateItem(this, path.Section, path.Row);
        }

        /// <summary>
        /// Scrolls so that the row at path stands at position (0 = at the top of the view, 0.5 = in
        /// the middle, 1 = at the bottom), as far as the content allows.
        /// </summary>
        public void ScrollToPath(ListViewPath path, float position = 0f, bool animated = true)
        {
            if (needsReload)
            {
                ReloadData();
            }
            if (path.Section < 0 || path.Section >= rowTops.Length || path.Row < 0 || path.Row >= rowTops[path.Section].Length)
            {
                return;
            }
            float top = rowTops[path.Section][path.Row];
            float height = rowHeights[path.Section][path.Row];
            ScrollTo(new Vector2(ContentOffsetX, top - (Viewport.Height - height) * position), animated);
        }

        /// <summary>
        /// Releases every row, then asks the data source again for the sections, headers, heights
        /// and the shown rows.
        /// </summary>
        public void ReloadData()
        {
            if (Content == null)
            {
                needsReload = true;
                return;
            }
            needsReload = false;
            foreach (UIListViewItem item in visibleItems.Values.ToList())
            {
                Release(item);
            }
            visibleItems.Clear();
            ReleaseHeaders();
            ComputeMetrics();
            Content.Height = contentHeight;
            PlaceHeaders();
            UpdateVisibleItems(true);
        }

        /// <summary>
        /// A row was chosen by a person: it becomes selected and OnItemSelected is raised.
        /// </summary>
        internal void ItemChosen(UIListViewItem item)
        {
            if (!AllowsSelection || GetVisibleItem(item.Path) != item)
            {
                return;
            }
            ListViewPath path = item.Path;
            SelectItem(path);
            OnItemSelected.Invoke(path.Section, path.Row);
        }

        protected override void Initialize()
        {
            base.Initialize();
            Horizontal = false;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            Content.Width = Viewport.Width;
            if (needsReload)
            {
                ReloadData();
                return;
            }
            Content.Height = contentHeight;
            PlaceHeaders();
            foreach (KeyValuePair<ListViewPath, UIListViewItem> pair in visibleItems)
            {
                Place(pair.Value, pair.Key);
            }
            UpdateVisibleItems(false);
        }

        protected override void OnContentScrolled()
        {
            base.OnContentScrolled();
            UpdateVisibleItems(false);
        }

        // Shows the rows within sight and releases the others; changed is true when the set of rows
        // has changed before (a reload), so that OnVisibleItemsChanged is raised.
        private void UpdateVisibleItems(bool changed)
        {
            if (updatingItems || dataSource == null)
            {
                if (changed)
                {
                    OnVisibleItemsChanged.Invoke();
                }
                return;
            }
            updatingItems = true;
            try
            {
                HashSet<ListViewPath> wanted = RowsInSight();
                foreach (ListViewPath path in visibleItems.Keys.Where(p => !wanted.Contains(p)).ToList())
                {
                    Release(visibleItems[path]);
                    visibleItems.Remove(path);
                    changed = true;
                }
                foreach (ListViewPath path in wanted.OrderBy(p => p))
                {
                    if (visibleItems.ContainsKey(path))
                    {
                        continue;
                    }
                    UIListViewItem item = dataSource.GetItem(this, path.Section, path.Row);
                    if (item == null)
                    {
                        continue;
                    }
                    lentItems.Remove(item);
                    item.ListView = this;
                    item.Path = path;
                    Place(item, path);
                    visibleItems[path] = item;
                    changed = true;
                }
                foreach (UIListViewItem item in lentItems)
                {
                    Release(item);
                }
                lentItems.Clear();
            }
            finally
            {
                updatingItems = false;
            }
            if (changed)
            {
                OnVisibleItemsChanged.Invoke();
            }
        }

        // The rows of non-zero height that overlap the view's rectangle.
        private HashSet<ListViewPath> RowsInSight()
        {
            HashSet<ListViewPath> rows = new HashSet<ListViewPath>();
            float top = ContentOffsetY;
            float bottom = top + Viewport.Height;
            for (int section = 0; section < rowTops.Length; section++)
            {
                for (int row = 0; row < rowTops[section].Length; row++)
                {
                    float rowTop = rowTops[section][row];
                    float rowHeight = rowHeights[section][row];
                    if (rowHeight > 0f && rowTop < bottom && rowTop + rowHeight > top)
                    {
                        rows.Add(new ListViewPath(section, row));
                    }
                }
            }
            return rows;
        }

        private void ComputeMetrics()
        {
            int sections = dataSource != null ? dataSource.GetSectionCount(this) : 0;
            sectionTops = new float[sections];
            headerHeights = new float[sections];
            rowTops = new float[sections][];
            rowHeights = new float[sections][];
            float y = 0f;
            for (int section = 0; section < sections; section++)
            {
                sectionTops[section] = y;
                headerHeights[section] = dataSource.GetHeaderHeight(this, section);
                y += headerHeights[section];
                int rows = dataSource.GetRowCount(this, section);
                rowTops[section] = new float[rows];
                rowHeights[section] = new float[rows];
                for (int row = 0; row < rows; row++)
                {
                    rowTops[section][row] = y;
                    rowHeights[section][row] = dataSource.GetItemHeight(this, section, row);
                    y += rowHeights[section][row];
                }
            }
            contentHeight = y;
            for (int section = 0; section < sections; section++)
            {
                UIRect header = dataSource.GetHeader(this, section, out bool autoDestroy);
                headers.Add(header);
                headersAutoDestroy.Add(autoDestroy);
            }
        }

        private void PlaceHeaders()
        {
            for (int section = 0; section < headers.Count && section < sectionTops.Length; section++)
            {
                UIRect header = headers[section];
                if (header == null)
                {
                    continue;
                }
                AdoptChild(header);
                header.Size = new Vector2(Content.Width, headerHeights[section]);
                header.Position = new Vector2(0f, sectionTops[section]);
            }
        }

        // Destroys the headers the data source gave up; the others stay with their owner.
        private void ReleaseHeaders()
        {
            for (int i = 0; i < headers.Count; i++)
            {
                if (headers[i] != null && headersAutoDestroy[i])
                {
                    Destroy(headers[i].gameObject);
                }
            }
            headers.Clear();
            headersAutoDestroy.Clear();
        }

        private void Place(UIListViewItem item, ListViewPath path)
        {
            AdoptChild(item);
            item.Active = true;
            item.Size = new Vector2(Content.Width, rowHeights[path.Section][path.Row]);
            item.Position = new Vector2(0f, rowTops[path.Section][path.Row]);
        }

        // Puts a view into the content.
        private void AdoptChild(UIRect view)
        {
            if (view.transform.parent != Content.transform)
            {
                view.Parent = Content.transform;
            }
        }

        private void Release(UIListViewItem item)
        {
            if (item == null)
            {
                return;
            }
            item.ListView = null;
            if (!string.IsNullOrEmpty(item.RecycleId))
            {
                if (!recycledItems.TryGetValue(item.RecycleId, out List<UIListViewItem> pool))
                {
                    pool = new List<UIListViewItem>();
                    recycledItems[item.RecycleId] = pool;
                }
                if (!pool.Contains(item))
                {
                    pool.Add(item);
                }
                item.Active = false;
            }
            else if (item.AutoDestroy)
            {
                item.Active = false;
                Destroy(item.gameObject);
            }
            else
            {
                item.Active = false;
            }
        }
    }
}
