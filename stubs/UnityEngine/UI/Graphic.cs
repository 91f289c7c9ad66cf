// Stand-in for the Unity engine's Graphic: the base of visible UI elements, keeping colour, material and whether it catches the pointer; it draws nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;

        public virtual Material material { get; set; }

        public virtual bool raycastTarget { get; set; } = true;

        public RectTransform rectTransform => transform as RectTransform;

        // The mesh is never built here: nothing is drawn.
        protected virtual void UpdateGeometry()
        {
        }

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }
    }
}
