// Stand-in for the Unity engine's IPointerEnterHandler: a component told when the pointer comes over its object.
namespace UnityEngine.EventSystems
{
    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }
}
