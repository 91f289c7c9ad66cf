/*
 * Base for Unity UI components that report analytics. On first initialisation it looks up the
 * UIRect on the same GameObject and resolves IAnalyticEventManager from the IoC container. It then
 * builds display and interaction event objects, each tagged with a uid and the UIRect's runtime
 * type. Initialize only runs once thanks to the initialized flag, so calling it before Awake is
 * harmless.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.UI.RemoteAnalytics.Basic;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.RemoteAnalytics
{
    public abstract class AnalyticsComponentBase : MonoBehaviour
    {
        protected const string AnalyticPrefixCta = "App_CTA_";
        protected const string AnalyticPrefixView = "App_VIEW_";
        
        private bool initialized;

        private IAnalyticEventManager analyticEventManager;
        protected UIRect uiRect;

        protected virtual void Awake()
        {
            if (!initialized)
                Initialize();
        }

        public void Initialize()
        {
            if (initialized)
                return;

            uiRect = GetComponent<UIRect>();
            analyticEventManager = IoC.Get<IAnalyticEventManager>();
            
            // The throw comes before initialized is set, so a later Initialize call repeats both
            // lookups instead of staying half-initialised.
            if (!uiRect)
            {
                throw new NullReferenceException($"uiRect not found {gameObject.name} {GetType()}");    
            }

            initialized = true;
        }

        /// <summary>
        /// Both factory methods read uiRect, so Initialize must have succeeded first; each call
        /// returns a new event object.
        /// </summary>
        protected IElementDisplayAnalyticEvent GetElementDisplayAnalyticCollector(string uid)
        {
            return new BasicElementDisplayAnalyticEvent(analyticEventManager, uid, uiRect.GetType());
        }
        
        protected IInteractionAnalyticEvent GetInteractionAnalyticCollector(string uid)
        {
            return new BasicInteractionAnalyticEvent(analyticEventManager, uid, uiRect.GetType());
        }
    }
}
