// Stand-in for the Unity engine's PointerEventData: what a pointer (mouse or touch) event carries.
namespace UnityEngine.EventSystems
{
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem)
            : base(eventSystem)
        {
        }

        public enum InputButton
        {
            Left = 0
        }

        public InputButton button { get; set; } = InputButton.Left;

        // The wheel's turn in this event (positive y is away from the person).
        public Vector2 scrollDelta { get; set; }
    }
}
