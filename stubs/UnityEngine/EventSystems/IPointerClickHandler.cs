// Stand-in for the Unity engine's IPointerClickHandler: a component told when its object is clicked.
namespace UnityEngine.EventSystems
{
    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}
