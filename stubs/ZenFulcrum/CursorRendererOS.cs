// Stand-in for the ZenFulcrum embedded browser's CursorRendererOS: shows the page's cursor as the system cursor; there is no page cursor here.
using UnityEngine;

namespace ZenFulcrum.EmbeddedBrowser
{
    public class CursorRendererOS : MonoBehaviour
    {
    }
}
