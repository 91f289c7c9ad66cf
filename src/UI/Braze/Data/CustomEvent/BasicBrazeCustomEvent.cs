/*
 * Base Braze custom event holding a validated name, the prefixed full name and an optional
 * property dictionary for subclasses to fill.
 */
using System.Collections.Generic;
using Sydenor.Backend.Settings;
using PeldaRia.Utils;

namespace Sydenor.UI.Braze.Data.CustomEvent {
    /// <summary>
    /// FullName prefixes the name, e.g. "tutorial_ride_finished" becomes
    /// "sydenor_app_tutorial_ride_finished".
    /// </summary>
    public class BasicBrazeCustomEvent : IBrazeCustomEvent {

        private const string BrazeSydenorAppPrefix = "sydenor_app_";

        public BasicBrazeCustomEvent(string name) {
            // StringUtils.EmptyToNull turns "" into null, so an empty name is rejected with
            // ArgumentNullException just like null.
            Name = StringUtils.EmptyToNull(name) ?? throw new System.ArgumentNullException(nameof(name));
            FullName = BrazeSydenorAppPrefix + name;
		}

        /// <summary>
        /// Builds a new event on every read from the debug-panel config value, or returns null when
        /// that value is null or empty.
        /// </summary>
        public static IBrazeCustomEvent BrazeTestEvent1 {
            get {
                return !string.IsNullOrEmpty(AppConfig.BrazeConfig.BrazeDebugPanelCustomEvent)
                    ? new BasicBrazeCustomEvent(AppConfig.BrazeConfig.BrazeDebugPanelCustomEvent)
                    : null;
            }
        }

        public string Name { get; }
        public string FullName { get; }
        /// <summary>
        /// Null unless a subclass assigns it.
        /// </summary>
        public Dictionary<string, object> Properties { get; protected set; }
    }
}
