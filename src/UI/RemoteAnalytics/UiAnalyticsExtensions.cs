/*
 * Extension helpers that turn analytics enums into the strings sent as parameter values, derive
 * names for UI types and screens, and fetch or attach analytics components on UI elements. Mapped
 * enum members become fixed strings, and any other member falls back to its ToString name. Type
 * names are shortened to the prefix they share with their base type. Screen names come from the
 * controller type with a trailing Controller removed.
 */
using System;
using Sydenor.UI.RemoteAnalytics.Model;
using Sydenor.UI.Video;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.UI.ListView;
using PeldaRia.Utils;

namespace Sydenor.UI.RemoteAnalytics
{
    public static class UiAnalyticsExtensions
    {
        public static string ToAnalyticsValue(this AnalyticsComponentType act)
        {
            string value;

            switch (act)
            {
                case AnalyticsComponentType.Screen:
                {
                    value = "screen";
                    break;
                }

                case AnalyticsComponentType.View:
                {
                    value = "view";
                    break;
                }

                case AnalyticsComponentType.Rect:
                {
                    value = "rect";
                    break;
                }

                default:
                {
                    // A member without a mapping uses its enum name, so a new member still yields
                    // a value.
                    value = act.ToString();
                    break;
                }
            }

            return value;
        }

        public static string ToAnalyticValue(this VideoPlayerType type)
        {
            string value;
            switch (type)
            {
                case VideoPlayerType.SydenorVideoPlayer:
                {
                    value = "SydenorVideoPlayer";
                    break;
                }

                case VideoPlayerType.UnityVideoPlayer:
                {
                    value = "UnityVideoPlayer";
                    break;
                }

                case VideoPlayerType.AvProVideoPlayer:
                {
                    value = "AvProVideoPlayer";
                    break;
                }

                default:
                {
                    value = type.ToString();
                    break;
                }
            }

            return value;
        }


        /// <summary>
        /// Returns the longest common leading part of the type's name and its base type's name. For
        /// example, ButtonRed deriving from ButtonBase gives "Button". With no base type, or no
        /// matching first character, the full name is returned.
        /// </summary>
        public static string GetSharedName(this Type type)
        {
            var currentName = type.Name;
            var parentName = type.BaseType?.Name;
            if (parentName == null)
                return currentName;

            var shareLen = 0;
            while (shareLen < currentName.Length && shareLen < parentName.Length && currentName[shareLen].Equals(parentName[shareLen]))
            {
                shareLen++;
            }

            return shareLen >= 1 ? currentName.Substring(0, shareLen) : type.Name;
        }

        public static string GetScreenName(this UIScreen uiScreen)
        {
            // A screen that tests false yields an empty name rather than an exception.
            if (!uiScreen) return string.Empty;
            var controller = uiScreen.GetController();
            if (!controller)
            {
                // Without a controller, the screen's own type gives the name through its shared
                // prefix.
                return GetSharedName(uiScreen.GetType());
            }

            var name = controller.GetType().Name;
            const string controllerSuffix = "Controller";
            if (name.EndsWith(controllerSuffix))
            {
                // For example, LoginController becomes Login. Names without the suffix are kept as
                // they are.
                name = name.Remove(name.Length - controllerSuffix.Length);
            }

            return name;
        }

        private static T GetAnalytics<T>(this UIRect uiT) where T : AnalyticsComponentBase
        {
            // An existing component is reused, and only a newly added one gets Initialize, so
            // repeated calls return the same component without re-initializing it.
            var result = uiT.GetComponent<T>();
            if (result != null) return result;
            result = uiT.AddComponent<T>();
            result.Initialize();
            return result;
        }

        public static AnalyticsComponentButton GetAnalytics(this UIButton uiButton)
        {
            return uiButton.GetAnalytics<AnalyticsComponentButton>();
        } 
        
        public static AnalyticsComponentScreen GetAnalytics(this UIScreen uiScreen)
        {
            return uiScreen.GetAnalytics<AnalyticsComponentScreen>();
        }

        public static AnalyticsComponentView GetAnalytics(this UIView uiView)
        {
            return uiView.GetAnalytics<AnalyticsComponentView>();
        }

        /// <summary>
        /// List views get the interaction list component rather than the view component used for
        /// plain views.
        /// </summary>
        public static AnalyticsInteractionComponentList GetListInteractionAnalytics(this UIListView uiView)
        {
            return uiView.GetAnalytics<AnalyticsInteractionComponentList>();
        }
    }
}
