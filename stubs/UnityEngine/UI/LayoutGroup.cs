// Stand-in for the Unity engine's LayoutGroup: the base of components that would arrange their children; it keeps its settings and moves nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : UIBehaviour
    {
        public TextAnchor childAlignment { get; set; } = TextAnchor.UpperLeft;
    }
}
