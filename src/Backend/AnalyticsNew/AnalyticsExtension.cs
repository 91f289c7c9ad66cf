/*
 * Turns a user's subscription state and several enums into the strings sent as analytics parameter
 * values, and copies or trims the parameter sets of AnalyticEvent objects. The subscription class
 * comes from UserSubscriptionHelper checks that run in a fixed priority order. The enum mappers
 * return fixed strings for known members and fall back to the enum name for any other value. Clone
 * lets one event serve as a template without sharing its parameter dictionary, and Clear cuts an
 * event down to chosen keys.
 */
using System;

namespace Sydenor.Backend.AnalyticsNew {
    using Backend.AnalyticsNew.Model;
    using Backend.TrialChallenge.Model;
    using Backend.User.Settings;
    using Backend.User;
    using Backend.User.Subscription;
    using Backend.Settings;

    using System.Collections.Generic;
    using System.Linq;

    public static class AnalyticsExtension {
        
        /*
         * Helpers
         */

        private static AnalyticsSubscriptionType ToAnalyticsSubscriptionType(this UserData data) {
            // The checks run in priority order: an active subscription beats a trial, and a trial
            // beats both flags. The out values from the two calls are read only after both checks
            // have failed. For example, a user with no subscription and no trial, with
            // noActiveSubscription true, gets Cancelled even when trialDisabled is also true.
            if (UserSubscriptionHelper.HasSubscription(data.Subscription, out var noActiveSubscription)) {
                // valid subscription
                return AnalyticsSubscriptionType.Premium;
            }
            if (UserSubscriptionHelper.HasTrial(data.Subscription, out bool trialDisabled)) {
                return AnalyticsSubscriptionType.Trial;
            }
            // no subscription, no trial
            if (noActiveSubscription) {
                // no active subscription (cancelled on one of the stores)
                return AnalyticsSubscriptionType.Cancelled;
            }
            if (trialDisabled) {
                return AnalyticsSubscriptionType.Expired;
            }
            return AnalyticsSubscriptionType.Free;
        }

        /// <summary>
        /// A null user gives an empty string rather than an exception. Otherwise the result is the
        /// enum name in lowercase, e.g. Premium becomes "premium".
        /// </summary>
        public static string ToAnalyticsSubscriptionValue(this UserData data) {
            if (data == null) {
                return string.Empty;
            }
            return data.ToAnalyticsSubscriptionType().ToString().ToLower();
        }

        /*
         * Specific specific type conversions
         */

        public static string ToAnalyticValue(this RouteOrderType value) {
            // Known members get fixed strings, so renaming a member does not change what is sent.
            // MaxGrade gives "max_grade", where plain lowercasing would give "maxgrade". Members
            // not listed fall back to the lowercased enum name.
            switch (value) {
                case RouteOrderType.Name: return "name";
                case RouteOrderType.Duration: return "duration";
                case RouteOrderType.Distance: return "distance";
                case RouteOrderType.Rating: return "rating";
                case RouteOrderType.Riders: return "riders";
                case RouteOrderType.MaxGrade: return "max_grade";
                default: return value.ToString().ToLower();
            }
        }

        public static string ToAnalyticValue(this RouteOrder value) {
            switch (value) {
                case RouteOrder.Ascending: return "asc";
                case RouteOrder.Descending: return "desc";
                default: return value.ToString().ToLower();
            }
        }

        /// <summary>
        /// Every value other than Running, including undefined ones, reports as "Cycling". Unlike
        /// most mappers here, these values keep their capital letter.
        /// </summary>
        public static string ToAnalyticValue(this SportProfile sport) {
            switch (sport) {
                case SportProfile.Cycling: return "Cycling";
                case SportProfile.Running: return "Running";
                default: return "Cycling";
            }
        }

        public static string ToAnalyticValue(this AnalyticPanoramaModeType modeType) {
            switch (modeType) {
                case AnalyticPanoramaModeType.Training: return "training";
                case AnalyticPanoramaModeType.Spectator: return "spectator";
                default: return modeType.ToString().ToLower();
            }
        }

        /// <summary>
        /// The fallback keeps the enum name's original casing, to match the capitalised fixed
        /// values above.
        /// </summary>
        public static string ToAnalyticValue(this VideoPlayerPreference pref) {
            switch (pref) {
                // WARN !!! these values are part of Firebase API it must not be changed !!!
                case VideoPlayerPreference.Compatibility: return "Compatibility";
                case VideoPlayerPreference.None: return "None";
                case VideoPlayerPreference.HighQuality: return "HighQuality";
                default: return pref.ToString();
            }
        }

        /// <summary>
        /// Members not listed fall back to the raw PascalCase enum name, unlike the camelCase fixed
        /// values.
        /// </summary>
        public static string ToAnalyticValue(this TrialChallengeTaskType type) {
            switch (type) {
                // these values should match the values on analytic BE api, do not change these values without changing values on BE side
                case TrialChallengeTaskType.DoWorkout: return "doWorkout";
                case TrialChallengeTaskType.RideRoute: return "rideRoute";
                case TrialChallengeTaskType.RideTimeTrial: return "rideTimeTrial";
                default: return type.ToString();
            }
        }

        /*
         * Generic functions
         */

        /// <summary>
        /// Create new instance of analytic event with the same parameter like the oringinal instance
        /// </summary>
        /// <param name="ae"></param>
        /// <returns></returns>
        public static AnalyticEvent Clone(this AnalyticEvent ae) {
            if (ae == null) {
                return null;
            }

            // The Parameters dictionary is copied, so adding or removing keys on the clone leaves
            // the original untouched. The values themselves are still shared references. A null
            // Parameters on the source makes the Dictionary constructor throw
            // ArgumentNullException.
            return new AnalyticEvent {
                Name = ae.Name,
                Parameters = new Dictionary<string, object>(ae.Parameters)
            };
        }

        /// <summary>
        /// Changes and returns the same instance. With null keepParams, all parameters are removed
        /// in place. Otherwise the dictionary is replaced by a new one holding only the listed
        /// keys: params {a, b, c} with keepParams {a, x} leave {a}. Anyone still holding the old
        /// dictionary keeps the full set.
        /// </summary>
        public static AnalyticEvent Clear(this AnalyticEvent ae, IEnumerable<string> keepParams = null) {
            if (ae == null) {
                return null;
            }

            if (keepParams == null) {
                ae.Parameters.Clear();
            } else {
                ae.Parameters = ae.Parameters.Where(g => keepParams.Contains(g.Key)).ToDictionary(g => g.Key, g => g.Value);
            }

            return ae;
        }

        /// <summary>
        /// Cloning is lazy: events are cloned only when the result is enumerated, and each
        /// enumeration makes fresh clones. A null sequence returns null.
        /// </summary>
        public static IEnumerable<AnalyticEvent> Clone(this IEnumerable<AnalyticEvent> aes) {
            return aes?.Select(Clone);
        }
    }
}
