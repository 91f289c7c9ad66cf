// Stand-in for the Unity engine's Toggle: an on/off Selectable; a change of isOn raises onValueChanged, and a left click or submit flips it.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool on;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public bool isOn
        {
            get => on;
            set => Set(value, true);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                Flip();
            }
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            Flip();
        }

        private void Flip()
        {
            if (IsActive() && IsInteractable())
            {
                isOn = !isOn;
            }
        }

        /// <summary>
        /// Unity's Toggle also updates its toggle group and fades its check graphic here; this stub
        /// only stores the value and raises onValueChanged.
        /// </summary>
        private void Set(bool value, bool sendCallback)
        {
            if (on == value)
            {
                return;
            }
            on = value;
            if (sendCallback)
            {
                onValueChanged.Invoke(on);
            }
        }
    }
}
