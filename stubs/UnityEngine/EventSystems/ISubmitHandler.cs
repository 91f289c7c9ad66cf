// Stand-in for the Unity engine's ISubmitHandler: a component told when the submit key is pressed while its object is selected.
namespace UnityEngine.EventSystems
{
    public interface ISubmitHandler : IEventSystemHandler
    {
        void OnSubmit(BaseEventData eventData);
    }
}
