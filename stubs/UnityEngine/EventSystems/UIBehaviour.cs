// Stand-in for the Unity engine's UIBehaviour: the base of UI components, with the life-cycle methods they override; UI components live on a RectTransform.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected UIBehaviour()
        {
            RequireRectTransform(gameObject);
        }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }

        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        // Unity's RequireComponent(typeof(RectTransform)) on UI components: the object's Transform becomes a RectTransform.
        internal static void RequireRectTransform(GameObject owner)
        {
            if (owner != null && !(owner.transform is RectTransform))
            {
                owner.AddComponent<RectTransform>();
            }
        }
    }
}
