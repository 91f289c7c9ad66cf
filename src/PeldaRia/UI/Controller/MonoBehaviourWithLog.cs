using AiUnity.NLog.Core;
using PeldaRia.Logging;
using UnityEngine;

namespace PeldaRia.UI.Controller
{
    /// <summary>
    /// A script component with a logger named after its concrete type.
    /// </summary>
    public class MonoBehaviourWithLog : MonoBehaviour
    {
        protected readonly NLogger log;

        protected MonoBehaviourWithLog()
        {
            log = SydenorLogger.GetLogger(GetType());
        }
    }
}
