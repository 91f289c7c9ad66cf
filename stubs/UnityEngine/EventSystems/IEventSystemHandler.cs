// Stand-in for the Unity engine's IEventSystemHandler: the base of the interfaces through which ExecuteEvents reaches components.
namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }
}
