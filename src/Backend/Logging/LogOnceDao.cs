/*
 * Stores the integer hashes that record which log messages were already written, one set for the
 * app and one for the current user. The DAO classes save a set as a JSON integer array under a
 * storage key that is either app-wide or user-scoped. LogOnceManager keeps the sets in memory,
 * loads them at construction or when the user changes, and writes the whole set back after each
 * new hash or clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using JetBrains.Annotations;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Logging {

    public abstract class LogOnceBaseDao : BaseDao {

        protected abstract string GetKey();

        public HashSet<int> Load() {
            // A missing key yields an empty set, never null.
            var arr = storage.LoadJson<int[]>(GetKey());
            return arr != null ? new HashSet<int>(arr) : new HashSet<int>();
        }

        public void Save(HashSet<int> set) {
            if (set == null) {
                throw new ArgumentNullException(nameof(set));
            }
            // The whole set is rewritten on every save, and element order is not kept.
            storage.SaveJson(GetKey(), set.ToArray());
        }
    }

    public class LogOncePerAppDao : LogOnceBaseDao {
        protected override string GetKey() {
            return StorageManager.CreateKey("log", "appLogOnce");
        }

        public override void RemoveAll() {
            storage.Delete(GetKey());
        }
    }

    public class LogOncePerUserDao : LogOnceBaseDao {
        private readonly int userId;

        public LogOncePerUserDao(int userId) {
            this.userId = userId;
        }

        protected override string GetKey() {
            return StorageManager.CreateUserKey(userId, "log", "userLogOnce");
        }

        public override void RemoveAll() {
            storage.Delete(GetKey());
        }
    }

    [UsedImplicitly]
    public class LogOnceManager {

        private LogOncePerUserDao userDao;
        private readonly LogOnceBaseDao appDao;
        private readonly HashSet<int> loggedPerApp = new HashSet<int>();
        private HashSet<int> loggedPerUser;

        public LogOnceManager() {
            appDao = new LogOncePerAppDao();
            LoadAppDao();
        }

        public void SetUserId(int userId) {
            // A negative id means no user: the DAO and the loaded set both become null, and
            // per-user checks return false until a non-negative id is set.
            userDao = userId < 0 ? null : new LogOncePerUserDao(userId);
            LoadUserDao();
        }

        /// <summary>
        /// Returns true only the first time a hash is seen for the current user, and saves at once.
        /// For example, hash 42 gives true on the first call and false on the next, and it stays
        /// false after a restart because the set is reloaded from storage.
        /// </summary>
        public bool CheckAndAddLogPerUser(int hash) {

            if (userDao == null) {
                return false;
            }

            if (loggedPerUser.Contains(hash)) {
                return false;
            }

            loggedPerUser.Add(hash);
            SaveUserDao();
            return true;
        }

        public void ClearUserHashes() {
            // With no user both the clear and the save do nothing.
            loggedPerUser?.Clear();
            SaveUserDao();
        }

        public bool CheckAndAddLogPerApp(int hash) {
            if (loggedPerApp.Contains(hash)) {
                return false;
            }

            loggedPerApp.Add(hash);
            SaveAppDao();
            return true;
        }

        public void ClearAppHashes() {
            loggedPerApp.Clear();
            SaveAppDao();
        }

        private void LoadUserDao() {
            loggedPerUser = userDao?.Load();
        }

        private void SaveUserDao() {
            userDao?.Save(loggedPerUser);
        }

        private void LoadAppDao() {
            // UnionWith merges the stored hashes into the set created at field initialization,
            // which lets the field stay readonly.
            loggedPerApp.UnionWith(appDao.Load());
        }

        private void SaveAppDao() {
            appDao?.Save(loggedPerApp);
        }
    }
}
