using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeldaRia.UI.ToggleBar
{
    /// <summary>
    /// A row of segments of which one is selected (SelectedIndex, -1 while none is). The segments
    /// share the bar's width equally; SetPreferredWidth sizes the bar so that the widest content
    /// plus Inset on both sides fits each segment. Clicking a segment selects it; a change of the
    /// selection raises OnValueChanged with the new index. The bar itself is one Selectable
    /// (SelectableComponent) for keyboard navigation: selecting it raises OnSelected, Submit
    /// selects the next segment (after the last, the first).
    /// </summary>
    public class UIToggleBar : UIView, ISelectHandler, ISubmitHandler
    {
        private readonly List<UIToggleBarItem> items = new List<UIToggleBarItem>();

        private int selectedIndex = -1;

        private float inset;

        public Selectable SelectableComponent { get; private set; }

        public UnityEvent<int> OnValueChanged { get; } = new UnityEvent<int>();

        public UnityEvent<BaseEventData> OnSelected { get; } = new UnityEvent<BaseEventData>();

        public UnityEvent<UIToggleBarItem> OnItemAdded { get; } = new UnityEvent<UIToggleBarItem>();

        public int ItemCount => items.Count;

        /// <summary>
        /// The space kept on both sides of a segment's content by SetPreferredWidth.
        /// </summary>
        public float Inset
        {
            get => inset;
            set
            {
                inset = value;
                NeedsLayoutChildren = true;
            }
        }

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
                for (int i = 0; i < items.Count; i++)
                {
                    items[i].Selected = i == selectedIndex;
                }
                OnValueChanged.Invoke(selectedIndex);
            }
        }

        public UIToggleBarItem GetItem(int index)
        {
            return items[index];
        }

        public void AddItem(UIToggleBarItem item)
        {
            item.Parent = transform;
            item.OnItemClicked.AddListener(clicked => SelectedIndex = items.IndexOf(clicked));
            items.Add(item);
            NeedsLayoutChildren = true;
            OnItemAdded.Invoke(item);
        }

        public UIToggleBarTextItem AddTextItem(string text)
        {
            UIToggleBarTextItem item = Create<UIToggleBarTextItem>(transform, text);
            item.Label.Text = text;
            AddItem(item);
            return item;
        }

        public void AddTextItems(IEnumerable<string> texts)
        {
            foreach (string text in texts)
            {
                AddTextItem(text);
            }
        }

        public void SetPreferredWidth()
        {
            float widest = 0f;
            foreach (UIToggleBarItem item in items)
            {
                widest = Mathf.Max(widest, item.PreferredContentWidth);
            }
            Width = items.Count * (widest + 2f * inset);
            LayoutChildren();
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            OnSelected.Invoke(eventData);
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (items.Count > 0 && SelectableComponent.IsActive() && SelectableComponent.IsInteractable())
            {
                SelectedIndex = (selectedIndex + 1) % items.Count;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            Background();
            SelectableComponent = gameObject.AddComponent<Selectable>();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            if (items.Count == 0)
            {
                return;
            }
            float width = Width / items.Count;
            for (int i = 0; i < items.Count; i++)
            {
                items[i].Size = new Vector2(width, Height);
                items[i].Position = new Vector2(i * width, 0f);
            }
        }
    }
}
