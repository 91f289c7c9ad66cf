// Stand-in for the Unity engine's BaseEventData: what an event sent by the event system carries.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
            this.eventSystem = eventSystem;
        }

        public EventSystem eventSystem { get; }
    }
}
