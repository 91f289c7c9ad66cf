// Stand-in for the Zendesk SDK's ZendeskMain (an outside help-desk service): keeps its settings and the identity it is given;
// it reaches no help desk, so it reports itself initialised from its first frame.
using UnityEngine;
using Zendesk.Internal.Models.Common;

namespace Zendesk.UI
{
    public class ZendeskMain : MonoBehaviour
    {
        public string appId;

        public string clientId;

        public string zendeskUrl;

        public string commonTags;

        public ZendeskUI zendeskUI;

        public InitialisationStatus InitialisationStatus { get; private set; } = InitialisationStatus.NotStarted;

        public string IdentityEmail { get; private set; }

        public string IdentityName { get; private set; }

        public void SetAnonymousIdentity(string email, string name)
        {
            IdentityEmail = email;
            IdentityName = name;
        }

        private void Start()
        {
            if (zendeskUI == null)
            {
                zendeskUI = GetComponent<ZendeskUI>();
            }
            InitialisationStatus = InitialisationStatus.Initialised;
        }
    }
}
