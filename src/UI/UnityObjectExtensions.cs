using UnityEngine;

namespace Sydenor.UI {
    public static class UnityObjectExtensions {
        /// <summary>
        /// Destroys the object at the end of the frame, as Object.Destroy does.
        /// </summary>
        public static void Destroy(this Object obj) {
	        Object.Destroy(obj);
        }
    }
}
