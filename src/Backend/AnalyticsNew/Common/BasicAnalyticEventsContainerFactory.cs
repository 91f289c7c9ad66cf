/*
 * Creates analytic event containers pre-filled with the client id, a timestamp in microseconds and
 * the current user's properties. User properties live in one dictionary guarded by a lock.
 * RegisterUser replaces them, UnregisterUser empties them, and a UserDataChangedMessage refreshes
 * only the user type. Each Create copies the dictionary's state at that moment into the new
 * container.
 */
#define NLOG_ALL
using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.AnalyticsNew.Model;
using Sydenor.Backend.LorvaVo;
using Sydenor.Backend.User;

using PeldaRia.Configurations;
using PeldaRia.Logging;
namespace Sydenor.Backend.AnalyticsNew.Common
{
    /// <summary>
    /// All analytics events have something default parameters like ClientId,
    /// name of SDK, app version and so on...
    /// </summary>
    public class BasicAnalyticEventsContainerFactory : EventAggregatorSubscriber, IAnalyticEventsContainerFactory, IHandle<UserDataChangedMessage>
    {
        private static readonly NLogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Every read and write of userProperties takes this lock, so Create never copies a
        /// half-updated set while a register, unregister or change message is in progress.
        /// </summary>
        private readonly object userDataLock;
        private readonly IBuildConfig buildConfig;
        private readonly IAnalyticConfig analyticConfig;
        private readonly Dictionary<string, string> userProperties;

        public BasicAnalyticEventsContainerFactory(IBuildConfig buildConfig, IAnalyticConfig analyticConfig) : base(null, true)
        {
            this.analyticConfig = analyticConfig;
            this.buildConfig    = buildConfig;
            this.userDataLock   = new object();
            this.userProperties = new Dictionary<string, string>();
        }


        /// <summary>
        /// Create container with Google analytics event and append user specific parameters
        /// </summary>
        /// <returns></returns>
        public AnalyticEventsContainer Create()
        {
            var container = new AnalyticEventsContainer();
            AppendUserProperty(container);

            if (buildConfig.IsLorvavoApp)
            {
                // In this build variant the tg login and subscription states are added after the
                // user properties. They are read from the static TgManager at creation time.
                container.AddUserProperty("tg_login", TgManager.TgSubscriptionStatus.TgLoginStatus.ToString());
                container.AddUserProperty("tg_subscription", TgManager.TgSubscriptionStatus.SubscriptionActive.ToString());
            }

            container.ClientId = analyticConfig.ClientId;
            // Milliseconds times 1000 gives microseconds, so 2,000 ms becomes 2,000,000.
            // PersistAnalyticEventPublisher compares against this value in the same unit.
            container.TimeStamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() * 1000;
            return container;
        }

        /// <summary>
        /// Define user as logged and contain user data into event
        /// </summary>
        /// <param name="userData"></param>
        public void RegisterUser(UserData userData)
        {
            lock (userDataLock)
            {
                // Clearing first means a null userData, or a failure partway through, leaves none
                // of the previous user's properties. If the subscription lookup throws, only
                // user_sydenor_id remains.
                userProperties.Clear();

                try
                {
                    if (userData is null)
                        return;

                    userProperties.Add("user_sydenor_id", userData.Id.ToString());
                    userProperties.Add("user_type", userData.ToAnalyticsSubscriptionValue());

                    Log.Debug("User was registered into analytics event container");
                }
                catch (Exception e)
                {
                    Log.Warn(e,"Cannot obtain user data");
                }
            }
        }
        
        public void UnregisterUser()
        {
            lock (userDataLock)
            {
                userProperties.Clear();
            }

            Log.Debug("User was unregistered from analytics event container");
        }

        /// <summary>
        /// Contain user subscription value into property
        /// </summary>
        /// <param name="message"></param>
        public void Handle(UserDataChangedMessage message)
        {
            Log.Debug("User will be updated by user data change message");
            UpdateUserProperties(message.Data);
        }

        private void AppendUserProperty(AnalyticEventsContainer container)
        {
            lock (userDataLock)
            {
                // With no properties, the container's UserId is left as it was rather than set to
                // empty.
                if (userProperties.Count == 0) return;

                // The id can be missing. If a change message arrives before RegisterUser,
                // UpdateUserProperties adds only user_type, so the container gets an empty UserId
                // plus that one property.
                if (userProperties.ContainsKey("user_sydenor_id"))
                    container.UserId = userProperties["user_sydenor_id"];
                else
                    container.UserId = string.Empty;

                foreach (var property in userProperties)
                {
                    container.AddUserProperty(property.Key, property.Value);
                }
            }
        }
        
        private void UpdateUserProperties(UserData userData)
        {
            lock (userDataLock)
            {
                // Null data from a change message empties the properties, with the same effect as
                // UnregisterUser.
                if (userData is null)
                {
                    userProperties.Clear();
                    return;
                }

                try
                {
                    // Only user_type is set or overwritten here; user_sydenor_id stays as
                    // RegisterUser left it.
                    userProperties["user_type"] = userData.ToAnalyticsSubscriptionValue();
                    Log.Debug("User data was updated into analytics event container");
                }
                catch (Exception e)
                {
                    Log.Warn(e,"Cannot update user data");
                }
            }
        }
    }
}
