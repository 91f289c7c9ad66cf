// Stand-in for the Unity engine's IScrollHandler: a component told when the mouse wheel turns over its object.
namespace UnityEngine.EventSystems
{
    public interface IScrollHandler : IEventSystemHandler
    {
        void OnScroll(PointerEventData eventData);
    }
}
