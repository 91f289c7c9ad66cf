/*
 * Stores route video metadata as JSON under per-route storage keys and turns route ids into keys
 * and absolute directories. Load checks that the stored RouteId matches the requested one and sets
 * mismatched entries aside. LoadAll lists numeric subkeys under the videos root and sends each one
 * through Load, so unreadable or mismatched entries are dropped from the result. Delete and
 * RemoveAll pass the per-route directory key to DeleteAll; the manager also places the video and
 * temp files in that directory.
 */
using System.Collections.Generic;
using System.IO;
using Sydenor.Backend.Storage;
using AiUnity.NLog.Core;
using PeldaRia.Logging;

namespace Sydenor.Backend.Route.Video
{
    public class RouteVideoDao: BaseDao
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        public RouteVideoDao(IStorageManager storage) : base(storage)
        {
        }

        public RouteVideoInfo Load(int routeId)
        {
            string key = GetVideoInfoKey(routeId);
            var videoInfo = storage.LoadJson<RouteVideoInfo>(key);
            if (videoInfo == null) return null;
            // An info whose RouteId differs from the id in its key is logged and passed to
            // MoveError, and the caller gets null as if nothing were stored.
            if (videoInfo.RouteId != routeId)
            {
                log.Error($"Load: wrong video RouteId: {videoInfo.RouteId}, key: {key}");
                storage.MoveError(key);
                return null;
            }

            return videoInfo;
        }

        public List<RouteVideoInfo> LoadAll()
        {
            string key = GetVideosDirKey();
            var result = new List<RouteVideoInfo>();
            var keys = storage.GetSubKeys(key);
            foreach (var routeIdKey in keys)
            {
                // Subkeys that aren't integers are skipped, so other entries in the videos
                // directory never become infos.
                if (int.TryParse(routeIdKey, out int routeId))
                {
                    var videoInfo = Load(routeId);
                    if (videoInfo != null)
                    {
                        result.Add(videoInfo);
                    }
                }
            }

            return result;
        }

        public void Save(RouteVideoInfo videoInfo)
        {
            string key = GetVideoInfoKey(videoInfo.RouteId);
            storage.SaveJson(key, videoInfo);
        }

        public void Delete(int routeId)
        {
            string key = GetVideoDirKey(routeId);
            storage.DeleteAll(key);
        }

        public override void RemoveAll()
        {
            // Only routes whose info loads through Load are reached; a directory without a valid
            // info is left in place.
            foreach (var videoInfo in LoadAll())
            {
                string key = GetVideoDirKey(videoInfo.RouteId);
                storage.DeleteAll(key);
            }
        }

        public string GetVideoDir(int routeId)
        {
            return Path.Combine(storage.Dir, GetVideoDirKey(routeId));
        }
        
        private static string GetVideoDirKey(int routeId)
        {
            return StorageManager.CreateKey("videos", routeId);
        }

        public string GetVideosDir()
        {
            return Path.Combine(storage.Dir, GetVideosDirKey());
        }
        
        private static string GetVideosDirKey()
        {
            return StorageManager.CreateKey("videos");
        }

        private static string GetVideoInfoKey(int routeId)
        {
            // The info key starts with the same parts as the directory key from GetVideoDirKey.
            return StorageManager.CreateKey("videos", routeId, "info");
        }
    }
}
