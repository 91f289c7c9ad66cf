// Stand-in for the Zendesk SDK's ZendeskUI: the help-desk panel; opening support shows its canvas, which the user's close hides. Nothing is fetched.
using UnityEngine;

namespace Zendesk.UI
{
    public class ZendeskUI : MonoBehaviour
    {
        public bool useZendeskUIButtons = true;

        public GameObject zendeskCanvas;

        public void OpenSupport(string articleId)
        {
            if (zendeskCanvas == null)
            {
                zendeskCanvas = new GameObject("ZendeskCanvas");
                zendeskCanvas.transform.SetParent(transform, false);
            }
            zendeskCanvas.SetActive(true);
        }

        public void RefreshPage()
        {
        }
    }
}
