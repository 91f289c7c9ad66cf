// Stand-in for the Unity engine's Component: something attached to a GameObject, reaching its transform and sibling components.
namespace UnityEngine
{
    public class Component : Object
    {
        // Components are made by GameObject.AddComponent, which names the owner while the constructor runs.
        public Component()
        {
            gameObject = GameObject.Constructing;
        }

        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject?.transform;

        public override string name
        {
            get => gameObject?.name;
            set
            {
                if (gameObject != null)
                {
                    gameObject.name = value;
                }
            }
        }

        public T GetComponent<T>()
        {
            return gameObject != null ? gameObject.GetComponent<T>() : default;
        }

        public T[] GetComponents<T>()
        {
            return gameObject != null ? gameObject.GetComponents<T>() : new T[0];
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return gameObject != null ? gameObject.GetComponentInChildren<T>(includeInactive) : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return gameObject != null ? gameObject.GetComponentsInChildren<T>(includeInactive) : new T[0];
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            return gameObject != null ? gameObject.GetComponentInParent<T>(includeInactive) : default;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            return gameObject != null ? gameObject.GetComponentsInParent<T>(includeInactive) : new T[0];
        }

        /// <summary>
        /// Destroying a Transform this way strips it from its GameObject like any other component,
        /// while Unity refuses to destroy a Transform and reports an error.
        /// </summary>
        internal override void DestroyObject()
        {
            base.DestroyObject();
            if (gameObject != null && !gameObject.isDestroyed)
            {
                gameObject.RemoveComponent(this);
            }
        }
    }
}
