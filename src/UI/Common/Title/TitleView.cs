/*
 * Title bar sized to the width of the enclosing screen. It holds a centered icon-and-text title, a
 * round close button on the right, and a horizontal group on the left that callers fill through
 * AddLeftSideContent. Its height is 75 on desktop and 100 otherwise. Clicking the close button
 * runs whatever CloseButtonAction currently holds. The desktop and mobile subclasses add nothing
 * to the base.
 */
using System;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Title
{
    public class TitleViewBase : UIRect
    {
        
        public int GetHeight()
        {
            if (UIScreenUtil.Platform() == PlatformType.Desktop)
                return 75;
            else
                return 100;
        }

        public UIButton CloseButton { get; private set; }

        public Action CloseButtonAction { get; set; }
        
        private UIImageLabel titleLabel;

        private UIRect leftSideContent;
        public HorizontalLayoutGroup LeftSideLayout { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            titleLabel = ImageLabelFactory.Create(transform, 36, FontTypeFace.Proportional);
            titleLabel.name = "titleLabel";
            titleLabel.Label.Color = Colors.White;
            titleLabel.RaycastTarget = false;

            CloseButton = ButtonFactory.Create(transform, null, null, ButtonSize.Plain, ButtonStyle.Round);
            CloseButton.name = "CloseButton";
            CloseButton.Size = new Vector2(48, 48);
            CloseButton.Image.Size = new Vector2(25, 25);
            CloseButton.Icon = Resources.Load<Sprite>("Images/Common/closeOverlay");
            CloseButton.BackgroundColor = Colors.Clear;
            // The lambda reads CloseButtonAction at click time, so a later assignment takes
            // effect, and a null action makes the click do nothing.
            CloseButton.OnClick.AddListener(() => CloseButtonAction?.Invoke());

            leftSideContent = Create<UIRect>(transform, "leftSideContent");
            LeftSideLayout = leftSideContent.AddComponent<HorizontalLayoutGroup>();
            LeftSideLayout.childControlHeight = false;
            LeftSideLayout.childControlWidth = false;
            LeftSideLayout.childForceExpandHeight = false;
            LeftSideLayout.childForceExpandWidth = false;
            LeftSideLayout.spacing = 10;

            Height = GetHeight();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            var screen = GetComponentInParent<UIScreen>();
            if(screen)
                Width = screen.Width;
            
            titleLabel.Width = Width;
            titleLabel.Height = GetHeight();
            // Leaves 230 units for the side areas. For example, at width 1280 a title label wider
            // than 1050 is clipped to 1050 and switched to auto-sizing so its text shrinks to fit.
            if (titleLabel.Label.Width > Width - 230)
            {
                titleLabel.Label.Width = Width - 230;
                titleLabel.Label.EnableAutoSizing = true;
            }

            titleLabel.Layout(0.5f, 0, 0.5f, 0);

            CloseButton.Layout(1, 0, 1, 0, 0, 24, 30);
            
            leftSideContent.Layout(0, 0, 0, 0, 30, 24, 0, 0);
        }

        /// <summary>
        /// Trims the label to its text, then pads it by 10 in width and 3 in height, so a trimmed
        /// 200x40 label becomes 210x43.
        /// </summary>
        public void SetTitle(string title)
        {
            titleLabel.Text = title;
            titleLabel.Size = new Vector2(Width, GetHeight());
            titleLabel.Label.TrimSize();
            var size = titleLabel.Label.Size;
            size.x += 10;
            size.y += 3;
            titleLabel.Label.Size = size;
        }

        public void SetTitleIcon(Sprite icon, Vector2 iconSize)
        {
            titleLabel.Image.Sprite = icon;
            titleLabel.Image.Size = iconSize;
        }

        public void AddLeftSideContent(UIRect content)
        {
            // Reparenting under the left group lets its HorizontalLayoutGroup place the content
            // beside existing items, 10 units apart.
            content.Parent = leftSideContent.transform;
        }
    }

    public class TitleViewDesktop : TitleViewBase
    {
        
    }
    
    public class TitleViewMobile : TitleViewBase
    {
        
    }
}
