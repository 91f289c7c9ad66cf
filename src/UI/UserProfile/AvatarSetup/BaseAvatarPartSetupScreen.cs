/*
 * Base for screens that pick one avatar part from a list of T. The content view is a UIListView
 * that uses this screen as its data source over data, with one section of fixed-height rows under
 * a blank 192-high header. When AllowColorChange is true, a vertical colour slider sits beside the
 * avatar. A null list from SetData shows an error view whose retry calls OnTryAgainButtonClick.
 * The avatar, slider and list are hidden together while a loading indicator or the error view
 * exists. Subclasses provide row filling, texts, the analytics id and, for colour, the slider
 * colours.
 */
namespace Sydenor.UI.UserProfile.AvatarSetup
{
    public abstract class BaseAvatarPartSetupScreen<T> : BaseAvatarSetupScreen, PeldaRia.UI.ListView.IListViewDataSource
    {
        protected Sydenor.UI.Common.UIColorSlider colorSlider;

        protected Sydenor.UI.Workout.Common.ErrorView errorView;

        /// <summary>
        /// Every row is the same item type, so one recycle id is enough.
        /// </summary>
        private const string ItemRecycleId = "RecycleId";

        protected System.Collections.Generic.List<T> data;

        /// <summary>
        /// -1 means nothing is selected. ScrollToSelectedItem does nothing while it is -1.
        /// </summary>
        private int selectedIndex = -1;

        protected abstract string SelectedItemText { get; }

        protected abstract bool AllowColorChange { get; }

        protected abstract void SetItem(Sydenor.UI.UserProfile.AvatarSetup.Common.PartListViewItem item, T data);

        protected abstract Sydenor.UI.RemoteAnalytics.Model.AnalyticsComponentButtonId GetListAnalyticsId();

        /// <summary>
        /// Holds the list created by CreateContentView.
        /// </summary>
        protected PeldaRia.UI.ListView.UIListView ListView
        {
            get
            {
                return contentScrollView as PeldaRia.UI.ListView.UIListView;
            }
        }

        protected virtual Sydenor.UI.Common.UIColorSlider CreateColorSlider()
        {
            return PeldaRia.UI.UIRect.Create<Sydenor.UI.Common.UIColorSlider>(base.transform, null);
        }

        protected override void Initialize()
        {
            base.Initialize();
            // Without colour change, colorSlider stays null, and every use below checks it. With
            // colour change, a subclass must override GetSliderColors, because the base version
            // throws.
            if (AllowColorChange)
            {
                colorSlider = CreateColorSlider();
                colorSlider.name = "colorSlider";
                colorSlider.Direction = UnityEngine.UI.Slider.Direction.TopToBottom;
                colorSlider.BackgroundThickness = 16f;
                colorSlider.HandleSize = 40f;
                colorSlider.SetGradient(GetSliderColors(), null);
            }
        }

        /// <summary>
        /// Called from BaseAvatarSetupScreen.Initialize, so this runs before the colour slider is
        /// created.
        /// </summary>
        protected override PeldaRia.UI.UIScrollView CreateContentView()
        {
            PeldaRia.UI.ListView.UIListView listView = PeldaRia.UI.UIRect.Create<PeldaRia.UI.ListView.UIListView>(base.transform, null);
            listView.name = "list";
            listView.DataSource = this;
            listView.OnItemSelected.AddListener(OnItemSelected);
            listView.AllowsSelection = true;
            listView.AllowsMultipleSelection = false;
            // Analytics reads each selected row's content id through GetSelectedItemContentId.
            Sydenor.UI.RemoteAnalytics.UiAnalyticsExtensions.GetListInteractionAnalytics(listView).Init(GetListAnalyticsId(), GetSelectedItemContentId);
            UnityEngine.Object.Destroy(listView.VerticalScrollBar.gameObject);
            return listView;
        }

        protected virtual string GetSelectedItemContentId(int section, int rowIndex)
        {
            // When data is missing or the row is past its end, an empty id is returned.
            if (data == null || data.Count <= rowIndex)
            {
                return string.Empty;
            }
            return data[rowIndex]?.ToString() ?? string.Empty;
        }

        protected virtual UnityEngine.Color[] GetSliderColors()
        {
            throw new System.NotImplementedException("Override in derrived class when AllowColorChange set to true!");
        }

        /// <summary>
        /// Only the row is kept, because the list has a single section.
        /// </summary>
        protected virtual void OnItemSelected(int section, int row)
        {
            selectedIndex = row;
        }

        public void ScrollToSelectedItem()
        {
            if (selectedIndex != -1)
            {
                PeldaRia.UI.ListView.ListViewPath path = new PeldaRia.UI.ListView.ListViewPath(0, selectedIndex);
                ListView.ScrollToPath(path, 0.5f, false);
            }
        }

        public void SetColorSelectorValue(UnityEngine.Color color)
        {
            if (!(colorSlider == null))
            {
                // The ColorChanged callback is detached while the value is set, so setting it in
                // code does not report it as a user change. It is restored afterwards. Layout and
                // background texture are brought up to date before the value is applied.
                System.Action<UnityEngine.Color> colorChanged = colorSlider.ColorChanged;
                colorSlider.ColorChanged = null;
                colorSlider.LayoutChildrenIfNeeded();
                colorSlider.UpdateBackgroundTextureIfNeeded();
                colorSlider.ColorValue = color;
                colorSlider.ColorChanged = colorChanged;
            }
        }

        /// <summary>
        /// The list is kept by reference. Null means loading failed and shows the error view. Any
        /// other list hides the error view and reloads the rows.
        /// </summary>
        public void SetData(System.Collections.Generic.List<T> data)
        {
            this.data = data;
            if (data == null)
            {
                ShowErrorView();
                return;
            }
            HideErrorView();
            ListView.ReloadData();
        }

        public void SetSelectedItem(int index)
        {
            selectedIndex = index;
            // An index of -1 clears the list selection; any other index selects that row in
            // section 0.
            if (index == -1)
            {
                ListView.DeselectAllItems();
            }
            else
            {
                ListView.SelectItem(new PeldaRia.UI.ListView.ListViewPath(0, index));
            }
        }

        public override void ShowLoadingIndicator(string message = null, System.Action cancelAction = null)
        {
            base.ShowLoadingIndicator(message, cancelAction);
            UpdateContentVisibility();
        }

        public override void HideLoadingIndicator()
        {
            base.HideLoadingIndicator();
            UpdateContentVisibility();
        }

        public override void SetFullScreenAvatarView(bool fullScreen)
        {
            base.SetFullScreenAvatarView(fullScreen);
            if ((bool)colorSlider)
            {
                colorSlider.Hidden = fullScreen;
            }
        }

        protected virtual void ShowErrorView()
        {
            // Only one error view exists at a time; further calls while it is shown do nothing.
            if (errorView == null)
            {
                errorView = PeldaRia.UI.UIRect.Create<Sydenor.UI.Workout.Common.ErrorView>(base.transform, null);
                // Retry removes the error view before the subclass reloads, so a new failure can
                // show it again.
                errorView.SetButtonAction(delegate
                {
                    HideErrorView();
                    OnTryAgainButtonClick();
                });
                errorView.TrimSize();
                UpdateContentVisibility();
                NeedsLayoutChildren = true;
            }
        }

        protected virtual void HideErrorView()
        {
            if (errorView != null)
            {
                // The reference is cleared right away because Destroy takes effect later, and
                // UpdateContentVisibility tests this field.
                UnityEngine.Object.Destroy(errorView.gameObject);
                errorView = null;
            }
            UpdateContentVisibility();
            NeedsLayoutChildren = true;
        }

        protected virtual void OnTryAgainButtonClick()
        {
        }

        private void UpdateContentVisibility()
        {
            // Content is hidden while a loading indicator or an error view exists.
            bool hidden = loadingIndicatorView != null || errorView != null;
            avatarView.Hidden = hidden;
            if ((bool)colorSlider)
            {
                colorSlider.Hidden = hidden;
            }
            ListView.Hidden = hidden;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            if ((bool)colorSlider)
            {
                // The slider spans the avatar's height and lines up horizontally with the back
                // button.
                colorSlider.Length = avatarView.Height;
                colorSlider.Top = avatarView.Top;
                colorSlider.CenterX = backButton.CenterX;
            }
            if (errorView != null)
            {
                errorView.Center = Size / 2f;
            }
        }

        public PeldaRia.UI.UIRect GetHeader(PeldaRia.UI.ListView.UIListView listView, int section, out bool autoDestroy)
        {
            autoDestroy = false;
            // The blank header only reserves the 192-unit gap above the first row.
            PeldaRia.UI.UIRect header = PeldaRia.UI.UIRect.Create<PeldaRia.UI.UIRect>(null);
            header.name = "dummyHeader";
            return header;
        }

        public float GetHeaderHeight(PeldaRia.UI.ListView.UIListView listView, int section)
        {
            return 192f;
        }

        public PeldaRia.UI.ListView.UIListViewItem GetItem(PeldaRia.UI.ListView.UIListView listView, int section, int row)
        {
            if (data == null)
            {
                return null;
            }
            // Recycled items are reused. The selected label text is set once, when an item is
            // first created.
            Sydenor.UI.UserProfile.AvatarSetup.Common.PartListViewItem item = listView.GetRecycledItem(ItemRecycleId) as Sydenor.UI.UserProfile.AvatarSetup.Common.PartListViewItem;
            if (item == null)
            {
                item = PeldaRia.UI.UIRect.Create<Sydenor.UI.UserProfile.AvatarSetup.Common.PartListViewItem>(null);
                item.RecycleId = ItemRecycleId;
                item.AutoDestroy = true;
                item.SetSelectedLabel(SelectedItemText);
            }
            PeldaRia.UI.ListView.ListViewPath path = new PeldaRia.UI.ListView.ListViewPath(section, row);
            // row comes from the range set by GetRowCount, so it is within data.
            SetItem(item, data[row]);
            // A recycled item may carry another row's state, so its selection is set again for
            // this path.
            item.SetSelected(listView.IsItemSelected(path));
            return item;
        }

        public float GetItemHeight(PeldaRia.UI.ListView.UIListView listView, int section, int row)
        {
            return 200f;
        }

        public int GetRowCount(PeldaRia.UI.ListView.UIListView listView, int section)
        {
            if (data == null)
            {
                return 0;
            }
            return data.Count;
        }

        public int GetSectionCount(PeldaRia.UI.ListView.UIListView listView)
        {
            return 1;
        }

        public void UpdateItem(PeldaRia.UI.ListView.UIListView listView, int section, int row)
        {
            PeldaRia.UI.ListView.ListViewPath path = new PeldaRia.UI.ListView.ListViewPath(section, row);
            // Only a visible row is refreshed; rows off screen get their state in GetItem.
            if (listView.GetVisibleItem(path) is Sydenor.UI.UserProfile.AvatarSetup.Common.PartListViewItem item)
            {
                item.SetSelected(listView.IsItemSelected(path));
            }
        }
    }
}
