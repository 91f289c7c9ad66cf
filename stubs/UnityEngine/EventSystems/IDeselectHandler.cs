// Stand-in for the Unity engine's IDeselectHandler: a component told when its object stops being the selected one.
namespace UnityEngine.EventSystems
{
    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }
}
