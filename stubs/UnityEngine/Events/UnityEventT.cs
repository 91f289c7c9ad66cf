// Stand-in for the Unity engine's UnityEvent<T0>: an event with one argument whose listeners are called by Invoke.
namespace UnityEngine.Events
{
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            Remove(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Listeners())
            {
                call(arg0);
            }
        }
    }
}
