using AiUnity.NLog.Core;
using PeldaRia.Logging;
using UnityEngine.EventSystems;

namespace PeldaRia.UI.Controller
{
    /// <summary>
    /// A UI component (a UIBehaviour, with its life-cycle methods to override) with a logger named
    /// after its concrete type.
    /// </summary>
    public class UIBehaviourWithLog : UIBehaviour
    {
        protected readonly NLogger log;

        protected UIBehaviourWithLog()
        {
            log = SydenorLogger.GetLogger(GetType());
        }
    }
}
