// Stand-in for the Unity engine's ISelectHandler: a component told when its object becomes the selected one.
namespace UnityEngine.EventSystems
{
    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }
}
