// Stand-in for the Unity engine's Mask: clips its children to its Graphic (nothing is drawn, so it does nothing).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Mask : UIBehaviour
    {
    }
}
