// Stand-in for the Unity engine's IPointerExitHandler: a component told when the pointer leaves its object.
namespace UnityEngine.EventSystems
{
    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }
}
