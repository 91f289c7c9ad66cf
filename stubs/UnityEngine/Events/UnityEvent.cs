// Stand-in for the Unity engine's UnityEvent: an event without arguments whose listeners are called by Invoke.
namespace UnityEngine.Events
{
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            Remove(call);
        }

        public void Invoke()
        {
            foreach (UnityAction call in Listeners())
            {
                call();
            }
        }
    }
}
