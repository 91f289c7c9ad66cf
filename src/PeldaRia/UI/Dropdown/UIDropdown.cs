using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace PeldaRia.UI.Dropdown
{
    /// <summary>
    /// A button showing the selected entry's text (SelectedIndex, -1 while none is selected: an
    /// empty text). A click opens (shows) the list of entries below the button (one UIDropdownItem per
    /// entry, as high as the button, the list at most MaxHeight high, clipping the rest); clicking
    /// an entry selects it and closes the list, clicking the button again closes it. A change of
    /// the selection raises OnValueChanged with the new index.
    /// </summary>
    public class UIDropdown : UIButton
    {
        private readonly List<UIDropdownItem> items = new List<UIDropdownItem>();

        private int selectedIndex = -1;

        private UIView list;

        public UnityEvent<int> OnValueChanged { get; } = new UnityEvent<int>();

        public UnityEvent<UIDropdownItem> OnItemAdded { get; } = new UnityEvent<UIDropdownItem>();

        public float MaxHeight { get; set; } = float.MaxValue;

        public bool IsOpen => !list.Hidden;

        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                if (value < -1 || value >= items.Count)
                {
                    value = -1;
                }
                if (value == selectedIndex)
                {
                    return;
                }
                selectedIndex = value;
                Text = value < 0 ? string.Empty : items[value].Text;
                OnValueChanged.Invoke(value);
            }
        }

        public UIDropdownItem AddItem(string text)
        {
            UIDropdownItem item = Create<UIDropdownItem>(list.transform, text);
            item.Index = items.Count;
            item.Text = text;
            item.OnClick.AddListener(() =>
            {
                SelectedIndex = item.Index;
                Close();
            });
            items.Add(item);
            NeedsLayoutChildren = true;
            OnItemAdded.Invoke(item);
            return item;
        }

        /// <summary>
        /// Puts texts in place of the entries; nothing is selected afterwards (no event is raised).
        /// </summary>
        public void SetItems(IEnumerable<string> texts)
        {
            foreach (UIDropdownItem item in items)
            {
                Destroy(item.gameObject);
            }
            items.Clear();
            selectedIndex = -1;
            Text = string.Empty;
            foreach (string text in texts)
            {
                AddItem(text);
            }
        }

        public void Open()
        {
            list.Hidden = false;
            list.SetAsLastSibling();
            LayoutChildren();
        }

        public void Close()
        {
            list.Hidden = true;
        }

        protected override void Initialize()
        {
            base.Initialize();
            list = Create<UIView>(transform, "list");
            list.MaskChildren = true;
            list.Hidden = true;
            OnClick.AddListener(() =>
            {
                if (IsOpen)
                {
                    Close();
                }
                else
                {
                    Open();
                }
            });
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            float itemHeight = Height;
            for (int i = 0; i < items.Count; i++)
            {
                items[i].Size = new Vector2(Width, itemHeight);
                items[i].Position = new Vector2(0f, i * itemHeight);
            }
            list.Size = new Vector2(Width, Mathf.Min(MaxHeight, items.Count * itemHeight));
            list.Position = new Vector2(0f, Height);
        }
    }
}
