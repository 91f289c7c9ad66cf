// Stand-in for the Unity engine's CanvasScaler: keeps how the UI is scaled and sets its Canvas's scale factor each frame.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        public float scaleFactor { get; set; } = 1f;

        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);

        public float matchWidthOrHeight { get; set; }

        protected virtual void Update()
        {
            Handle();
        }

        // Only a constant pixel size is applied: the engine stand-in has no Screen yet whose size a reference resolution could be matched to.
        protected virtual void Handle()
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas != null)
            {
                canvas.scaleFactor = scaleFactor;
            }
        }
    }
}
