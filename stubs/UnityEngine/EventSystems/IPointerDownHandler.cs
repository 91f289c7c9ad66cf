// Stand-in for the Unity engine's IPointerDownHandler: a component told when a pointer button is pressed on its object.
namespace UnityEngine.EventSystems
{
    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }
}
