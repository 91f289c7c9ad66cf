/*
 * Builds a display analytics event for the UIScreen on the same GameObject, typed as Screen and
 * named after the screen; Awake throws when no UIScreen is present.
 */
using System;
using Sydenor.UI.RemoteAnalytics.Model;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.RemoteAnalytics
{
    public class AnalyticsComponentScreen : AnalyticsComponentBase
    {
        private UIScreen uiScreen;
        protected override void Awake()
        {
            base.Awake();

            uiScreen = GetComponent<UIScreen>();
            if(uiScreen == null)
            {
                throw new NullReferenceException($"button not found {gameObject.name} {GetType()}");
            }
        }

        /// <summary>
        /// For example, screen name "Home" gives the uid "App_VIEW_Home"; a new event is built on
        /// every call.
        /// </summary>
        public IElementDisplayAnalyticEvent GetElementDisplayAnalyticEvent()
        {
            var screenName = uiScreen.GetScreenName();
            var collector = GetElementDisplayAnalyticCollector(AnalyticPrefixView + screenName)
                .WithElementType(AnalyticsComponentType.Screen)
                .WithElementName(screenName);
            
            return collector;
        }
    }
}
