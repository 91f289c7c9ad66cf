// Stand-in for the Unity engine's IPointerUpHandler: a component told when a pointer button is released after a press on its object.
namespace UnityEngine.EventSystems
{
    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }
}
