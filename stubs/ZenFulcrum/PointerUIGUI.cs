// Stand-in for the ZenFulcrum embedded browser's PointerUIGUI: feeds a browser the UI pointer events over its image; no page takes them here.
using UnityEngine;

namespace ZenFulcrum.EmbeddedBrowser
{
    public class PointerUIGUI : MonoBehaviour, IBrowserUI
    {
    }
}
