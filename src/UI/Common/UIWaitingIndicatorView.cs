/*
 * Overlay that covers a target element with a translucent dark panel and a spinning sandglass,
 * plus an optional caption, percentage value and cancel button. SetTarget attaches it to the
 * target, Show and Hide toggle its visibility, and SetLabel updates the caption and progress text.
 * While visible, FixedUpdate turns the icon by a fixed step, and LayoutChildren matches the
 * target's size and picks a sandglass to suit it. Once destroyed, Show and Hide do nothing.
 * LayoutChildren reads target, so SetTarget must be called before layout.
 */
using System;
using PeldaRia.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Sydenor.UI.Factories;

namespace Sydenor.UI.Common
{
    public class UIWaitingIndicatorView : UIView
    {
        private const string WaitingIconSmallPath = "Images/Icons/sandglass-small";
        private const string WaitingIconMediumPath = "Images/Icons/sandglass-medium";
        private const string WaitingIconLargePath = "Images/Icons/sandglass-large";
        
        /// <summary>
        /// Degrees added per FixedUpdate call, which at Unity's default 50 fixed steps per second
        /// is 250 degrees per second.
        /// </summary>
        private const float RotationSpeed = 5f;

        private UIImage icon;
        private bool isStarted;
        private float rotationPhase;

        private Sprite iconSmall;
        private Sprite iconMedium;
        private Sprite iconLarge;
        
        private UIRect target;
        
        private UILabel label;
        private UILabel labelValue;
        public UIButton cancelButton;
        private UnityAction cancelAction;
        
        MouseOverPointer pointerComponent;

        private bool destroyed;

        protected override void Initialize()
        {
            base.Initialize();
            
            iconSmall = Resources.Load<Sprite>(WaitingIconSmallPath);
            iconMedium = Resources.Load<Sprite>(WaitingIconMediumPath);
            iconLarge = Resources.Load<Sprite>(WaitingIconLargePath);

            icon = Create<UIImage>(transform, "icon");
            // A centered pivot makes the sandglass rotate about its middle rather than a corner.
            icon.RectTransform.pivot = new Vector2(0.5f, 0.5f);

            Hidden = true;
            BackgroundColor = new Color(0.15f,0.15f,0.15f,0.8f);
            
            label = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            label.Font = Fonts.WorkSansBold;
            label.Color = Colors.Yellow;
            
            labelValue = LabelFactory.Create(transform, 20, FontTypeFace.Proportional);
            labelValue.Font = Fonts.WorkSansBold;
            labelValue.Color = Colors.Yellow;
            
            cancelButton = ButtonFactory.CreateOrange(transform, I18n.Dashboard.Get("cancelButton"), null, ButtonSize.Plain, ButtonStyle.Plain); 
            cancelButton.name = "cancelButton";
            pointerComponent = AddComponent<MouseOverPointer>();
        }
        
        protected override void Start()
        {
            isStarted = true;
            // Show may run before Start, when sibling order cannot yet be set, so the sibling
            // order is applied here.
            if(!Hidden)
                transform.SetAsLastSibling();
        }

        protected override void OnDestroy()
        {
            destroyed = true;
        }

        protected virtual void FixedUpdate()
        {
            if(Hidden)
                return;
            
            rotationPhase += RotationSpeed;
            icon.RectTransform.rotation = Quaternion.Euler(0,0,rotationPhase);
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // The overlay takes the target's size. For a button it also copies the position,
            // because SetTarget makes it the button's sibling rather than its child.
            Size = target.Size;

            if (target is UIButton)
                Position = target.Position;

            var uiView = target as UIView;
            if (uiView != null)
                CornerRadius = uiView.CornerRadius;

            // Picks the largest sandglass whose width fits more than twice into the shorter side.
            // For a 300x120 target with sprite widths of, say, 96, 64 and 32, 120 is not above 192
            // but is above 128, so the medium sprite is used.
            var minSize = Mathf.Min(Size.x,Size.y);
            if (minSize > iconLarge.rect.width * 2)
                icon.Sprite = iconLarge;
            else if (minSize > iconMedium.rect.width * 2)
                icon.Sprite = iconMedium;
            else
                icon.Sprite = iconSmall;
            
            icon.Size = icon.Sprite.rect.size;
            icon.Left = Size.x * 0.5f;
            icon.Top = Size.y * 0.5f;
            
            if (!string.IsNullOrEmpty(label.Text))
            {
                label.Width = Width;
                label.FontSize = 19;
                label.TrimSize();
                // Raises the icon by half the caption height so the icon and caption stay centered
                // together. The caption is then placed just under the icon, with the value 5 units
                // below the caption.
                icon.Top -= label.Height * 0.5f;
                
                label.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);
                label.Top = icon.Bottom + label.Height * 0.5f - icon.Height * icon.RectTransform.pivot.y;
                
                labelValue.Size = new Vector2(ParentSize.x,label.Height*1.5f);
                labelValue.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);
                labelValue.Top = label.Bottom + 5;
                labelValue.TextComponent.alignment = TextAlignmentOptions.Center;
            }
            cancelButton.Layout(0.5f, 0, 0.5f, 0, 0, icon.Bottom, 0, 0);
        }
        
        /// <summary>
        /// Hides the overlay if it was showing, then parents it to the target, or to the target's
        /// parent for buttons, and resets its position within that parent.
        /// </summary>
        public void SetTarget(UIRect target)
        {
            this.target = target;
            if (!Hidden)
                Hide();
            
            if (target is UIButton)
                transform.SetParent(target.transform.parent);
            else
                transform.SetParent(target.transform);
            Position = new Vector2();
        }

        public void SetLabel(string text, float value = 0f)
        {
            // Trimming first means text that differs only in surrounding whitespace does not
            // trigger a relayout. The value is a fraction: 0.42 shows as "42 %", while zero or
            // negative values clear the value text.
            text = text.Trim();
            
            if (label.Text != text)
            {
                label.Text = text;
                NeedsLayoutChildren = true;
            }

            if (value > 0)
            {
                labelValue.Text = (value * 100).ToString("0") + " %";
            }
            else
            {
                labelValue.Text = "";
            }
        }
        
        public void Show(UnityAction cancelAction = null)
        {
            if (destroyed)
                return;
            
            // A repeat call while already visible with the same cancel action is ignored. A
            // different action falls through so the button's listeners are replaced.
            if (!Hidden && this.cancelAction == cancelAction)
                return;
            
            this.cancelAction = cancelAction;
            
            Hidden = false;
            NeedsLayoutChildren = true;
            
            // Moving to the last sibling draws the overlay above its siblings. Before Start has
            // run, Start applies this step instead.
            if (isStarted)
                transform.SetAsLastSibling();
            
            // Clearing listeners first keeps an earlier cancel action from also running, and with
            // no action the button is hidden.
            cancelButton.OnClick.RemoveAllListeners();
            if (cancelAction != null)
                cancelButton.OnClick.AddListener(cancelAction);
            cancelButton.Hidden = cancelAction == null;

            pointerComponent.Pointer = MousePointerType.Sanduhr;
        }
        
        public void Hide()
        {
            if (destroyed)
                return;
            
            Hidden = true;
        }
    }
}
