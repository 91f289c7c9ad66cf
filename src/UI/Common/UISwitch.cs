/*
 * Draws an on/off switch as a rounded track with a sliding round handle, driven by a Unity Toggle
 * added to the same object. Each toggle change moves the handle and recolors the track, green for
 * on and orange for off. A one-shot flag decides whether that change is animated: the IsOn setter
 * clears it for an instant jump and the listener sets it back afterwards, so clicks and
 * SetOnAnimated animate. With ArrowControls set, the left and right arrow keys turn it off and on
 * while it holds EventSystem selection.
 */
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Sydenor.UI.Common
{
    public class UISwitch : UIView
    {
        public PeldaRia.UI.UIView Handle { get; private set; }
        
        public Toggle ToggleComponent { get; private set; }

        /// <summary>
        /// Read by the toggle listener and set back to true after each change.
        /// </summary>
        private bool animate = true;
        private float animationDuration = 0.05f;
        public bool ArrowControls;
        
        private const float DefaultWidth = 60;
        private const float DefaultHeight = 30;
        private const float HandleInset = 2;

        public bool IsOn
        {
            get => ToggleComponent.isOn;
            set
            {
                animate = false;
                ToggleComponent.isOn = value;
            }
        }

        public void SetOnAnimated(bool on)
        {
            animate = true;
            ToggleComponent.isOn = on;
        }

        public Toggle.ToggleEvent OnValueChanged
        {
            get => ToggleComponent.onValueChanged;
            set => ToggleComponent.onValueChanged = value;
        }

        protected override void Initialize()
        {
            base.Initialize();
            Handle = UIRect.Create<UIView>(transform, "Handle");
            Handle.BackgroundColor = Colors.White;
            // The handle ignores raycasts, so pointer events over it reach the switch and its
            // Toggle.
            Handle.RaycastTarget = false;
            ToggleComponent = this.AddComponent<Toggle>();
            ToggleComponent.onValueChanged.AddListener(value =>
            {
                UpdateHandle(animate);
                animate = true;
            });
            Size = new Vector2(DefaultWidth, DefaultHeight);
            // The handle is the track height minus a 2-unit inset top and bottom: 30 − 4 = 26.
            Handle.Size = Vector2.one * (DefaultHeight - HandleInset * 2);
            SetCornerRadius(float.MaxValue);
            Handle.SetCornerRadius(float.MaxValue);
            // The initial placement is not animated.
            UpdateHandle(false);
        }

        protected void UpdateHandle(bool animated)
        {
            // At the default size the on position is x = 60 − 26 − 2 = 32 and the off position is
            // x = 2, with a y inset of 2 in both.
            var pos = new Vector2(IsOn ? Width - Handle.Width - HandleInset : HandleInset, HandleInset);
            var color = IsOn ? Colors.Green : Colors.Orange;
            if (animated)
            {
                Handle.SetPositionAnimated(pos, animationDuration);
                SetBackgroundColorAnimated(color, animationDuration);
            }
            else
            {
                Handle.Position = pos;
                BackgroundColor = color;
            }
        }

        protected override void Update()
        {
            base.Update();
            if (ArrowControls)
            {
                // Arrows act only while this switch is selected; the null-conditional covers the
                // case of no current EventSystem.
                if (EventSystem.current?.currentSelectedGameObject == gameObject)
                {
                    if (Input.GetKeyDown(KeyCode.LeftArrow))
                    {
                        SetOnAnimated(false);
                    }
                    else if (Input.GetKeyDown(KeyCode.RightArrow))
                    {
                        SetOnAnimated(true);
                    }
                }
            }
        }
    }
}
