// Stand-in for the Unity engine's Behaviour: a component that can be switched on and off (a script hears of it: OnEnable, OnDisable).
namespace UnityEngine
{
    public class Behaviour : Component
    {
        private bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled != value)
                {
                    isEnabled = value;
                    EnabledChanged();
                }
            }
        }

        public bool isActiveAndEnabled => isEnabled && gameObject != null && gameObject.activeInHierarchy;

        internal virtual void EnabledChanged()
        {
        }
    }
}
