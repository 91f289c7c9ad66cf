/*
 * Builds UI analytics events as fluent parameter sets over a collector obtained from an analytic
 * event manager. The base class creates the collector for a given event name. It seeds ui_id and
 * the caller class, base class and shared name from the element type, and lets subclasses add more
 * named values, either fixed or supplied by a function. The display and interaction events expose
 * those setters through their interfaces by casting the returned base back to their own type. A
 * separate video-player collector works the same way for the videoplayer_used event. Sending is
 * skipped unless the required parameters have values.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.UI.RemoteAnalytics.Model;
using Sydenor.UI.Video;
using Sydenor.Backend.Settings;

namespace Sydenor.UI.RemoteAnalytics.Basic {

    public abstract class BaseUiAnalyticEvent {

        /// <summary>
        /// Holds every parameter of this event. Each With method writes into it, and SendAsync
        /// hands it on.
        /// </summary>
        private readonly IAnalyticEventDataCollector eventDataCollector;

        protected BaseUiAnalyticEvent(IAnalyticEventManager analyticEventManager, string eventName, string uid, Type elementType) {
            // A null manager and a manager that returns no collector both end in
            // ArgumentNullException, so a constructed event always has a collector.
            var newEventDataCollector = analyticEventManager?.CreateEventDataCollector(eventName);
            if (newEventDataCollector == null) {
                throw new ArgumentNullException(nameof(analyticEventManager));
            }

            eventDataCollector = newEventDataCollector;
            // Seeds the identifying parameters. With a null elementType, the three caller values
            // are passed on as null rather than throwing.
            WithUidInternal(uid)
                .WithCallerClassInternal(elementType?.Name)
                .WithCallerBaseClassInternal(elementType?.BaseType?.Name)
                .WithCallerInternal(elementType?.GetSharedName());
        }

        protected BaseUiAnalyticEvent WithValue(string name, string value) {
            eventDataCollector.WithParameterValue(name, value);
            return this;
        }

        /// <summary>
        /// Stores a function rather than a value. When the function is evaluated is decided by the
        /// collector.
        /// </summary>
        protected BaseUiAnalyticEvent WithFncValue(string name, Func<object> value) {
            eventDataCollector.WithFuncParameter(name, value);
            return this;
        }

        /// <summary>
        /// Writes the same three caller keys the constructor seeds, but here elementType is
        /// dereferenced directly, so a null type throws NullReferenceException.
        /// </summary>
        protected BaseUiAnalyticEvent WithUiElement(Type elementType) {
            eventDataCollector
                .WithParameterValue("caller_class", elementType.Name)
                .WithParameterValue("caller_base_class", elementType.BaseType?.Name)
                .WithParameterValue("caller", elementType.GetSharedName());
            return this;
        }

        protected BaseUiAnalyticEvent WithUidInternal(string uid) {
            return WithValue("ui_id", uid);
        }

        protected BaseUiAnalyticEvent WithCallerClassInternal(string callerClass) {
            return WithValue("caller_class", callerClass);
        }

        protected BaseUiAnalyticEvent WithCallerBaseClassInternal(string callerBaseClass) {
            return WithValue("caller_base_class", callerBaseClass);
        }

        protected BaseUiAnalyticEvent WithCallerInternal(string caller) {
            return WithValue("caller", caller);
        }

        protected BaseUiAnalyticEvent WithElementNameInternal(string name) {
            return WithValue("element_name", name);
        }

        protected BaseUiAnalyticEvent WithElementTypeInternal(AnalyticsComponentType ct) {
            return WithValue("element_type", ct.ToAnalyticsValue());
        }

        protected BaseUiAnalyticEvent WithParentScreenInternal(string parentScreen) {
            return WithValue("parent_screen", parentScreen);
        }

        public async Task SendAsync() {
            // Returns without sending when the collector has no custom params or lacks a value for
            // ui_id or caller_class. For example, an event built with a null uid completes without
            // a send.
            if (!eventDataCollector.HasCustomParams || !eventDataCollector.ContainsAndHasValue("ui_id") || !eventDataCollector.ContainsAndHasValue("caller_class")) {
                return;
            }

            await eventDataCollector.SendAsync();
        }
    }

    /// <summary>
    /// Event for element_displayed_event. Each setter returns this same instance typed as the
    /// interface, so calls can be chained.
    /// </summary>
    [UsedImplicitly]
    public class BasicElementDisplayAnalyticEvent : BaseUiAnalyticEvent, IElementDisplayAnalyticEvent {

        public BasicElementDisplayAnalyticEvent(IAnalyticEventManager analyticEventManager, string uid, Type elementType)
            : base(analyticEventManager, "element_displayed_event", uid, elementType) {
        }

        public IElementDisplayAnalyticEvent WithUid(string uid) {
            // The base With methods return this, so the cast back to the concrete type always
            // succeeds.
            return (BasicElementDisplayAnalyticEvent) WithUidInternal(uid);
        }

        public IElementDisplayAnalyticEvent WithCallerClass(string callerClass) {
            return (BasicElementDisplayAnalyticEvent) WithCallerClassInternal(callerClass);
        }

        public IElementDisplayAnalyticEvent WithCallerBaseClass(string callerBaseClass) {
            return (BasicElementDisplayAnalyticEvent) WithCallerBaseClassInternal(callerBaseClass);
        }

        public IElementDisplayAnalyticEvent WithCaller(string caller) {
            return (BasicElementDisplayAnalyticEvent) WithCallerInternal(caller);
        }

        public IElementDisplayAnalyticEvent WithElementName(string name) {
            return (BasicElementDisplayAnalyticEvent) WithElementNameInternal(name);
        }

        public IElementDisplayAnalyticEvent WithElementType(AnalyticsComponentType ct) {
            return (BasicElementDisplayAnalyticEvent) WithElementTypeInternal(ct);
        }

        public IElementDisplayAnalyticEvent WithParentScreen(string parentScreen) {
            // Writes parent_screen directly, the same key that WithParentScreenInternal uses.
            return (BasicElementDisplayAnalyticEvent) WithValue("parent_screen", parentScreen);
        }
    }

    /// <summary>
    /// Event for interaction_event. It adds interaction, button, view, page and content values on
    /// top of the base parameters.
    /// </summary>
    [UsedImplicitly]
    public class BasicInteractionAnalyticEvent : BaseUiAnalyticEvent, IInteractionAnalyticEvent {

        /// <summary>
        /// Element name recorded when a button is logged without its own name.
        /// </summary>
        private const string DefaultButtonName = "button";

        public BasicInteractionAnalyticEvent(IAnalyticEventManager analyticEventManager, string uid, Type elementType)
            : base(analyticEventManager, "interaction_event", uid, elementType) {
        }

        public IInteractionAnalyticEvent WithUid(string uid) {
            return (BasicInteractionAnalyticEvent) WithUidInternal(uid);
        }

        public IInteractionAnalyticEvent WithCallerClass(string callerClass) {
            return (BasicInteractionAnalyticEvent) WithCallerClassInternal(callerClass);
        }

        public IInteractionAnalyticEvent WithCallerBaseClass(string callerBaseClass) {
            return (BasicInteractionAnalyticEvent) WithCallerBaseClassInternal(callerBaseClass);
        }

        public IInteractionAnalyticEvent WithCaller(string caller) {
            return (BasicInteractionAnalyticEvent) WithCallerInternal(caller);
        }

        public IInteractionAnalyticEvent WithElementName(string name) {
            return (BasicInteractionAnalyticEvent) WithElementNameInternal(name);
        }

        public IInteractionAnalyticEvent WithInteractionId(string interactionId) {
            return (BasicInteractionAnalyticEvent) WithValue("interaction_id", interactionId);
        }

        public IInteractionAnalyticEvent WithButton(string interactiveId, string buttonName) {
            // Records a button as element_name plus interaction_id. For example,
            // WithButton("play") sets element_name to "button" and interaction_id to "play".
            return WithElementName(buttonName).WithInteractionId(interactiveId);
        }

        public IInteractionAnalyticEvent WithButton(string interactiveId) {
            return WithButton(interactiveId, DefaultButtonName);
        }

        public IInteractionAnalyticEvent WithDisplayViewName(string displayViewName) {
            return (BasicInteractionAnalyticEvent) WithValue("displayed_view", displayViewName);
        }

        public IInteractionAnalyticEvent WithCurrentPageFnc(Func<object> currentPageFnc) {
            // current_page is stored as a function, so its value is taken whenever the collector
            // evaluates it, not at this call.
            return (BasicInteractionAnalyticEvent) WithFncValue("current_page", currentPageFnc);
        }

        public IInteractionAnalyticEvent WithContent(Func<object> currentContentFnc) {
            return (BasicInteractionAnalyticEvent) WithFncValue("content_id", currentContentFnc);
        }

        /// <summary>
        /// Both overloads write content_id, one as a function and one as a fixed string. A later
        /// call takes whichever form the collector keeps for a repeated name.
        /// </summary>
        public IInteractionAnalyticEvent WithContent(string contentId) {
            return (BasicInteractionAnalyticEvent) WithValue("content_id", contentId);
        }
    }

    /// <summary>
    /// Collects videoplayer_used parameters on its own collector. Unlike the UI events, it seeds
    /// nothing in the constructor.
    /// </summary>
    public class BasicVideoPlayerUsedEventDataCollector : IVideoPlayerUsedEventDataCollector {

        private readonly IAnalyticEventDataCollector analyticEventDataCollector;

        /// <summary>
        /// Same guard as the UI events: a null manager or a null collector throws
        /// ArgumentNullException.
        /// </summary>
        public BasicVideoPlayerUsedEventDataCollector(IAnalyticEventManager analyticEventManager) {
            var newEventDataCollector = analyticEventManager?.CreateEventDataCollector("videoplayer_used");
            if (newEventDataCollector == null) {
                throw new ArgumentNullException(nameof(analyticEventManager));
            }

            analyticEventDataCollector = newEventDataCollector;
        }

        /// <summary>
        /// Route id is one of the two values SendAsync requires, along with the player type.
        /// </summary>
        public IVideoPlayerUsedEventDataCollector WithRoutId(int routeId) {
            analyticEventDataCollector.WithParameterValue("videoplayer_used_route_id", routeId);
            return this;
        }

        public IVideoPlayerUsedEventDataCollector WithVideoQuality(int quality) {
            analyticEventDataCollector.WithParameterValue("videoplayer_used_quality", quality);
            return this;
        }

        public IVideoPlayerUsedEventDataCollector WithPlayerPreferences(VideoPlayerPreference pref) {
            analyticEventDataCollector.WithParameterValue("videoplayer_used_selected_option", pref.ToAnalyticValue());
            return this;
        }

        public IVideoPlayerUsedEventDataCollector WithVideoPlayerType(VideoPlayerType type) {
            analyticEventDataCollector.WithParameterValue("videoplayer_used_type", type.ToAnalyticValue());
            return this;
        }

        public IVideoPlayerUsedEventDataCollector WithDownloadedVideo(bool wasDownloaded) {
            analyticEventDataCollector.WithParameterValue("videoplayer_used_downloaded", wasDownloaded);
            return this;
        }

        public async Task SendAsync() {
            // Sends only when route id and player type both have values. For example, an event
            // with only the quality set is dropped.
            if (!analyticEventDataCollector.HasCustomParams || !analyticEventDataCollector.ContainsAndHasValue("videoplayer_used_route_id") || !analyticEventDataCollector.ContainsAndHasValue("videoplayer_used_type")) {
                return;
            }

            await analyticEventDataCollector.SendAsync();
        }
    }
}
