using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Sydenor.UI.Common
{
    /// <summary>
    /// Switches the cursor while the pointer is over this object, and back to the default when it
    /// leaves or is disabled.
    /// </summary>
    public class MouseOverPointer : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// List of pointers. Witch MousePointerType index. 
        /// </summary>
        private static readonly ReadOnlyCollection<PointerDefinition> PointerResourceList = new List<PointerDefinition>
        {
            new PointerDefinition(""),
            new PointerDefinition("Images/pointers/PointerButtonHover", new Vector2(7,0)),
            new PointerDefinition("Images/pointers/PointerWaiting")
        }.AsReadOnly();
        
        private class PointerDefinition
        {
            public string ResourcePath { get; }
            
            public Vector2 HotSpot { get; }
            public CursorMode CursorMode { get; }

            private Texture2D texture;
            /// <summary>
            /// Loaded on first use and kept; an entry with an empty path always returns null.
            /// </summary>
            public Texture2D Texture
            {
                get
                {
                    if (!texture && ResourcePath != "")
                        texture = Resources.Load<Texture2D>(ResourcePath);

                    return texture;
                }
            }

            public PointerDefinition(string resourcePath = "", Vector2? hotSpot = null, CursorMode cursorMode = CursorMode.Auto)
            {
                ResourcePath = resourcePath;
                // The hotspot defaults to the top left corner of the texture.
                HotSpot = hotSpot ?? Vector2.zero;
                
                CursorMode = cursorMode;
            }

            public void Set()
            {
                Cursor.SetCursor(Texture, HotSpot, CursorMode);
            }
        }
        
        /// <summary>
        /// Type of pointer to show.
        /// </summary>
        public MousePointerType Pointer { get; set; } = MousePointerType.Hand;

        #region IPointerEnterHandler implementation
        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            var selectable = GetComponent<Selectable>();

            // Change mouse pointer only when component is enabled and interactable.
            if (selectable == null || selectable.enabled && selectable.interactable)
            {
                Show();
            }
        }
        #endregion IPointerEnterHandler implementation

        #region IPointerExitHandler implementation

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
            Hide();
        }

        #endregion IPointerExitHandler implementation

        /// <summary>
        /// Change the pointer to the type, set by component.
        /// </summary>
        private void Show()
        {
            SetPointer(Pointer);
        }

        /// <summary>
        /// Change pointer to default.
        /// </summary>
        private void Hide()
        {
            SetPointer(MousePointerType.Default);
        }

        /// <summary>
        /// Change pointer to given type.
        /// </summary>
        /// <param name="type">Type of pointer to show.</param>
        private void SetPointer(MousePointerType type)
        {
            PointerResourceList[(int)type].Set();
        }

        /// <summary>
        /// Hide pointer when component is disabled.
        /// </summary>
        void OnDisable()
        {
            Hide();
        }
    }
}
