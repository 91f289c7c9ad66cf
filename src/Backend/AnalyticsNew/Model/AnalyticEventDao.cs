/*
 * Stores analytic event containers through the base DAO's storage, one JSON entry per container.
 * Each key is built from the "analyticEvents" prefix and the container's timestamp. LoadAll walks
 * the prefix's sub keys and loads each entry; Save and Delete address a single entry by timestamp;
 * RemoveAll deletes the entries one at a time. Two containers with the same timestamp map to the
 * same key.
 */
namespace Sydenor.Backend.AnalyticsNew.Model {
    using AiUnity.NLog.Core;
    using PeldaRia.Logging;
    using PeldaRia.Utils;
    using Storage;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Common;

    public class AnalyticEventDao : BaseDao {
        private const string AnalyticsEventsDaoName = "analyticEvents";
        private static readonly NLogger AnalyticsLog = SydenorLogger.GetLogger("Analytics");
        private static readonly NLogger Log = SydenorLogger.GetLogger();

        public AnalyticEventDao() : base(null) { }

        public async Task<IEnumerable<AnalyticEventsContainer>> LoadAllAsync() {
            // Runs the synchronous LoadAll on a thread-pool thread.
            return await Task.Run(LoadAll);
        }

        /// <summary>
        /// As we could not load the list of all sub keys parallely in web gl we prepared this method
        /// to be called sequentially
        /// </summary>
        /// <returns></returns>
        public IEnumerable<AnalyticEventsContainer> LoadAll() {
            var res = new List<AnalyticEventsContainer>();
            var analyticsEventKey = GetAnalyticEventKey();
            // Each sub key is turned back into a full key before loading. The result keeps the
            // order in which GetSubKeys returns the keys.
            storage.GetSubKeys(analyticsEventKey, true).ForEach(subKey => {
                var fullSubKey = GetAnalyticEventKey(subKey);
                res.Add(storage.LoadJson<AnalyticEventsContainer>(fullSubKey));
            });
            return res;
        }

        public void Save(AnalyticEventsContainer analyticEvents) {
            if (analyticEvents == null) {
                // The exception carries the DAO key name, not the parameter name.
                throw new ArgumentNullException(AnalyticsEventsDaoName);
            }
            // The timestamp in decimal is the entry id, e.g. TimeStamp 123 gives id "123". A
            // container must keep the same timestamp for Delete to find it later.
            var localId = analyticEvents.TimeStamp.ToString();
            storage.SaveJson(GetAnalyticEventKey(localId), analyticEvents);
            LogDebug("Analytic events dao has been saved ID:" + localId + ".");
            AnalyticsLog.Info("Analytic events dao has been saved ID:" + localId + ".");
        }
        
        public void Delete(AnalyticEventsContainer eventsContainer) {
            // There is no null check here, so a null container throws NullReferenceException.
            var localId = eventsContainer.TimeStamp.ToString();
            storage.Delete(GetAnalyticEventKey(localId));
            LogDebug("Analytic events dao has been deleted ID:" + localId + ".");
        }

        public override void RemoveAll() {
            // you cannot delete all .data files on android and ios so remove all of them recursively
            
            var moveEventsKey = GetAnalyticEventKey();
            // Looks up every stored sub key and deletes each entry separately, instead of removing
            // the prefix in one call.
            var idList = storage.GetSubKeys(moveEventsKey, true);
            foreach (var id in idList) {
                storage.Delete(GetAnalyticEventKey(id));
            }
        }

        private static string GetAnalyticEventKey() {
            return StorageManager.CreateKey(AnalyticsEventsDaoName);
        }

        private static string GetAnalyticEventKey(string localId) {
            return StorageManager.CreateKey(AnalyticsEventsDaoName, localId);
        }

        private static void LogDebug(string message) {
            if (Log.IsDebugEnabled) {
                Log.Debug(message);
            }
        }
    }
}
