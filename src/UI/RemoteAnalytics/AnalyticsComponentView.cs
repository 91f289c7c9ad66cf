/*
 * Builds display analytics events for a UIView, typed as View and linked to the enclosing screen.
 * Awake throws when the GameObject has no UIView.
 */
using System;
using System.Linq;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.RemoteAnalytics
{
    public class AnalyticsComponentView : AnalyticsComponentBase
    {
        protected override void Awake()
        {
            base.Awake();

            var view = GetComponent<UIView>();
            if(view == null)
            {
                throw new NullReferenceException($"button not found {gameObject.name} {GetType()}");
            }
        }

        public IElementDisplayAnalyticEvent GetElementDisplayEvent(string uid)
        {
            var collector = GetElementDisplayAnalyticCollector(AnalyticPrefixView + uid);

            // GetComponentsInParent lists this object first and then its ancestors, so
            // LastOrDefault picks the outermost UIScreen, or null when there is none.
            var parentScreens = uiRect.GetComponentsInParent<UIScreen>();
            collector
                .WithElementType(Model.AnalyticsComponentType.View)
                .WithParentScreen(parentScreens?.LastOrDefault()?.GetType().GetSharedName());
                
            return collector;
        }
    }
}
