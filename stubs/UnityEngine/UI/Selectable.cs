// Stand-in for the Unity engine's Selectable: the base of controls that can be interactable and selected; a press selects it in the event system.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public bool interactable { get; set; } = true;

        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;

        public virtual bool IsInteractable()
        {
            return interactable;
        }

        public virtual void Select()
        {
            EventSystem.current?.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsInteractable())
            {
                EventSystem.current?.SetSelectedGameObject(gameObject);
            }
        }

        // The remaining events only change how the control would be tinted.
        public virtual void OnPointerUp(PointerEventData eventData)
        {
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
        }
    }
}
