/*
 * Tracks route video downloads in memory by route id, backed by infos that the DAO saves to disk.
 * Init rebuilds that map at startup: a video file of the expected size becomes a finished entry, a
 * partial temp file of at least 1 MiB becomes a paused entry, and any other case has its info
 * deleted. Starting a download saves the info, replaces the map entry and awaits the downloader.
 * The entry's Running flag, token and Result then drive GetVideoDownloadStatus. Pause and cancel
 * share one path and differ only in whether the temp file is kept, which lets a paused download
 * resume from the temp file's size.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Caliburn.Micro;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils.IO;
using AiUnity.NLog.Core;
using Sydenor.Backend.Http;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Storage;
using Sydenor.Backend.User.Settings;
using PeldaRia.Logging;
using Sydenor.Utils;
using JetBrains.Annotations;

namespace Sydenor.Backend.Route.Video
{
    [UsedImplicitly]
    public class RouteVideoManager: IDisposable
    {
        /// <summary>
        /// Raised with the route id on the UI thread once each awaited download returns, whatever
        /// its result; the empty delegate means it can be invoked without a null check.
        /// </summary>
        public event Action<int> DownloadCompleted = delegate { };

        private static readonly NLogger log = SydenorLogger.GetLogger();
        private const string VideoExtension = ".mp4";
        private const string TempExtension = ".part";
        private readonly RouteVideoDao dao;
        /// <summary>
        /// Status, progress and info queries read only this map, never the disk.
        /// </summary>
        private readonly Dictionary<int, VideoDownloadData> videoData = new Dictionary<int, VideoDownloadData>();
        private static readonly TimeSpan VideoDownloadRequestTimeout = TimeSpan.FromSeconds(15);

        public RouteVideoManager(LargeFilesStorageManager storageManager)
        {
            dao = new RouteVideoDao(storageManager);
        }
        
        public void Dispose()
        {
            // Download can be resumed after restarting app
            foreach (int routeId in videoData.Keys)
            {
                // Pausing sets KeepTempFile to true before it cancels, so the partial file stays
                // on disk and Init can restore it as a paused entry.
                if (GetVideoDownloadStatus(routeId) == RouteVideoDownloadStatus.Running)
                {
                    PauseVideoDownload(routeId);
                }
            }
        }

        public void Init()
        {
            if (log.IsDebugEnabled) log.Debug("Route videos path: " + dao.GetVideosDir());
            // Until Init runs the map is empty, so stored videos are invisible and every status
            // reads None.
            var arrOfVideos = dao.LoadAll();
            // Create fake video data with finished state
            foreach (RouteVideoInfo videoInfo in arrOfVideos)
            {
                if (ContainsVideoFile(videoInfo.RouteId))
                {
                    var videoDownloadData = new VideoDownloadData
                    {
                        Info = videoInfo,
                        Result = DownloaderResult.CreateDownloaded()
                    };

                    // The entry is added before the size check because IsValidVideoFile looks the
                    // info up in this map and would fail on a missing info.
                    videoData.Add(videoInfo.RouteId, videoDownloadData);

                    // On a size mismatch, DeleteVideo removes both the map entry and the stored
                    // directory.
                    if (!IsValidVideoFile(videoInfo.RouteId, true))
                        DeleteVideo(videoInfo.RouteId);
                }
                else if (ContainsTempVideoFile(videoInfo.RouteId))
                {
                    // 1048576 bytes is 1 MiB; a smaller partial download is discarded instead of
                    // being offered for resume.
                    if (GetVideoTempFileSize(videoInfo.RouteId) < 1048576)
                    {
                        dao.Delete(videoInfo.RouteId);
                    }
                    else
                    {
                        // A cancelled result with Paused set is reported as Paused, which
                        // CanResumeVideoDownload accepts.
                        var videoDownloadData = new VideoDownloadData
                        {
                            Info = videoInfo,
                            Result = DownloaderResult.CreateCancelled(),
                            Paused = true
                        };
                        
                        videoData.Add(videoInfo.RouteId, videoDownloadData);
                    }
                }
                else
                {
                    // Info file without actual video => delete it
                    dao.Delete(videoInfo.RouteId);
                }
            }
        }

        /// <summary>
        ///     Get all video infos (persisted on disk)
        /// </summary>
        public IReadOnlyList<RouteVideoInfo> GetVideoInfos()
        {
            var result = new List<RouteVideoInfo>();

            foreach (var pair in videoData)
            {
                result.Add(pair.Value.Info);
            }

            return result;
        }
        
        /// <summary>
        ///     Get video info (persisted on disk)
        /// </summary>
        [CanBeNull]
        public RouteVideoInfo GetVideoInfo(int routeId)
        {
            videoData.TryGetValue(routeId, out var videoDownloadData);
            return videoDownloadData?.Info;
        }
        
        public bool DeleteVideo(int routeId)
        {
            var videoDownloadData = GetVideoDownloadData(routeId);
            // A running download can't be deleted; cancel it and wait for Running to clear first.
            // A route with no entry still has its storage deleted.
            if (videoDownloadData != null && videoDownloadData.Running)
                return false;
            
            videoData.Remove(routeId);
            dao.Delete(routeId);
            return true;
        }

        public bool StartVideoDownloadAsync(int routeId, RouteVideoData routeVideoData, SportFlags sports, string name)
        {
            var existingVideoInfo = GetVideoInfo(routeId);
            // Any existing entry, including a failed, paused or cancelled one, blocks a fresh
            // start; such a route must go through Resume or DeleteVideo first.
            if (existingVideoInfo != null)  // video already created or downloaded
                return false;
            var videoInfo = CreateVideoInfo(routeId, routeVideoData, sports, name);
            // The info is saved before the download starts, so Init finds it after a restart even
            // if the download never finishes.
            dao.Save(videoInfo);
            StartVideoDownloadAsync(videoInfo);
            return true;
        }

        public bool ResumeVideoDownloadAsync(int routeId)
        {
            if (!CanResumeVideoDownload(routeId))
                return false;

            var videoInfo = GetVideoInfo(routeId);
            // The entry isn't running and holds no success result, so the offset comes from the
            // temp file size; for example, a 40,000,000-byte partial file resumes from byte
            // 40,000,000.
            var from = GetVideoDownloadedBytes(routeId);
            
            StartVideoDownloadAsync(videoInfo, from);

            return true;
        }

        public void PauseVideoDownload(int routeId)
        {
            CancelVideoDownload(routeId, true);
        }

        public List<int> PauseAllVideoDownloads()
        {
            var pausedRouteIds = new List<int>();
            
            foreach (int routeId in videoData.Keys)
            {
                if (GetVideoDownloadStatus(routeId) == RouteVideoDownloadStatus.Running)
                {
                    PauseVideoDownload(routeId);
                    pausedRouteIds.Add(routeId);
                }
            }

            log.Info("PauseAllVideoDownloads: " + String.Join(",", pausedRouteIds));

            return pausedRouteIds;
        }
        
        public void CancelVideoDownload(int routeId)
        {
            // Cancelling sets KeepTempFile to false and leaves the entry Cancelled, which
            // CanResumeVideoDownload rejects.
            CancelVideoDownload(routeId, false);
        }

        /// <summary>
        /// This is async void, so public callers get control back at the first await and can't
        /// observe the result; completion is reported only through DownloadCompleted.
        /// </summary>
        private async void StartVideoDownloadAsync(RouteVideoInfo videoInfo, long from = 0)
        {
            var filePath = GetVideoFilePath(videoInfo.RouteId);
            FilesystemUtils.EnsureDirsForFile(filePath);
            
            // Any previous entry, such as a paused one, is replaced, so each start or resume gets
            // a new downloader and token source.
            videoData.Remove(videoInfo.RouteId);
            // KeepTempFile starts true, so a failed download keeps its partial file and stays
            // resumable; only CancelVideoDownload with pause false turns it off.
            var data = new VideoDownloadData
            {
                Info = videoInfo,
                Paused = false,
                Running = true,
                Downloader = new VideoDownloaderToFile(videoInfo, filePath)
                {
                    KeepTempFile = true,
                    RetryPolicy = new DownloaderRetryPolicy(5, DownloaderRetryPolicy.ExpDelayGenerator),
                    RequestTimeout = VideoDownloadRequestTimeout
                },
                CancellationTokenSource = new CancellationTokenSource(),
            };
            
            videoData.Add(videoInfo.RouteId, data);
            DownloaderResult result = await data.Downloader.DownloadAsync(QueueId.Videos, from, data.CancellationTokenSource.Token);
            // Result stays null until the await returns, and it is set before Running is cleared.
            // A status read that sees Running false therefore always finds a result.
            data.Result = result;
            data.Running = false;

            if (data.Result.IsError)
            {
                if (log.IsDebugEnabled)
                    log.Debug($"Video download {data.Info.RouteId} failed with error: {data.Result}");
            }
            else if (data.Result.IsCancelled)
            {
                if (log.IsDebugEnabled)
                    log.Debug($"Video download {data.Info.RouteId} canceled/paused: {data.Result}");
            }
            else if (!new FileInfo(data.Downloader.FilePath).Exists && !data.Paused)
            {
                log.Error("Video download finished - downloaded video file does not exist" +
                          $" [route - {videoInfo.RouteId}, quality {videoInfo.Quality}]");
            }

            Execute.BeginOnUIThread(() => DownloadCompleted(videoInfo.RouteId));
        }

        private bool CanResumeVideoDownload(int routeId)
        {
            // This parses as (Paused or Failed) && temp file exists: a download is resumable only
            // when a partial file remains to continue from.
            return GetVideoDownloadStatus(routeId) is RouteVideoDownloadStatus.Paused
                or RouteVideoDownloadStatus.Failed
                && ContainsTempVideoFile(routeId);
        }

        private void CancelVideoDownload(int routeId, bool pause)
        {
            var videoDownloadData = GetVideoDownloadData(routeId);
            // Entries rebuilt by Init have no token source or downloader, so pausing or cancelling
            // them does nothing.
            if (videoDownloadData?.CancellationTokenSource == null || videoDownloadData.Downloader == null) return;
            
            // A second pause or cancel made while the first is still unwinding is ignored, so the
            // first call's choice of Paused and KeepTempFile stands.
            if (!videoDownloadData.CancellationTokenSource.IsCancellationRequested)
            {
                videoDownloadData.Paused = pause;
                videoDownloadData.Downloader.KeepTempFile = pause;
                videoDownloadData.CancellationTokenSource.Cancel();
            }
        }

        /// <summary>
        /// The status is read from Running, then the token's cancellation, then the stored Result.
        /// A paused download reports Pausing until its await returns, then Paused.
        /// </summary>
        public RouteVideoDownloadStatus GetVideoDownloadStatus(int routeId)
        {
            var videoDownloadData = GetVideoDownloadData(routeId);
            if (videoDownloadData == null) return RouteVideoDownloadStatus.None;

            if (videoDownloadData.Running)
            {
                if (videoDownloadData.CancellationTokenSource.IsCancellationRequested)
                {
                    return videoDownloadData.Paused
                        ? RouteVideoDownloadStatus.Pausing
                        : RouteVideoDownloadStatus.Cancelling;
                }

                return RouteVideoDownloadStatus.Running;
            }

            if (videoDownloadData.Result.Status == DownloaderResultStatus.None)
            {
                return RouteVideoDownloadStatus.Done;
            }

            if (videoDownloadData.Result.Status == DownloaderResultStatus.NotModified)
            {
                log.Error($"GetVideoDownloadStatus should never be {DownloaderResultStatus.NotModified}");
                return RouteVideoDownloadStatus.Failed;
            }

            if (videoDownloadData.Result.IsCancelled)
            {
                return videoDownloadData.Paused ? RouteVideoDownloadStatus.Paused : RouteVideoDownloadStatus.Cancelled;
            }
            
            return RouteVideoDownloadStatus.Failed;
        }

        public RouteVideoDownloadProgress GetVideoDownloadProgress(int routeId)
        {
            var videoInfo = GetVideoInfo(routeId);
            if (videoInfo == null)
            {
                // An unknown route gets zero bytes of zero, so its Value is 0.
                return new RouteVideoDownloadProgress();
            }
            
            return new RouteVideoDownloadProgress
            {
                DownloadedBytes = GetVideoDownloadedBytes(routeId),
                TotalBytes = videoInfo.Size,
            };
        }

        public long GetFreeSpaceForVideoDownload()
        {
            long freeSpace = FilesystemUtils.GetFreeSpace(dao.GetVideosDir(), AppConfig.KeepDriveSpaceBytes);
            if (log.IsDebugEnabled)
                log.Debug("Route videos path: " + dao.GetVideosDir() + "; available space: " + Units.FormatMemory(freeSpace));
            
            if (freeSpace == -1)
                return -1L;

            // Each tracked video's remaining bytes are subtracted as reserved space: 10 GB free
            // with a 3 GB video that is 1 GB done gives 8 GB. A finished video contributes 0
            // because its downloaded bytes equal its Size.
            foreach (int routeId in videoData.Keys)
            {
                var r = GetVideoInfo(routeId);
                var lr = GetVideoDownloadedBytes(routeId);
                long diff = r.Size - lr;
                freeSpace -= diff;
            }

            return freeSpace;
        }

        public bool ContainsVideoFile(int routeId)
        {
            return File.Exists(GetVideoFilePath(routeId));
        }

        /// <summary>
        /// A file is valid only when its length equals the info's Size exactly; doLog controls
        /// logging of a mismatch, not the result.
        /// </summary>
        public bool IsValidVideoFile(int routeId, bool doLog = false)
        {
            if (!ContainsVideoFile(routeId)) return false;
            var videoInfo = GetVideoInfo(routeId);
            if (videoInfo == null)
            {
                log.Error("Video consistency check: null videoInfo");
                return false;
            }
            
            var fileInfo = new FileInfo(GetVideoFilePath(routeId));
            if (doLog && videoInfo.Size != fileInfo.Length)
                log.Error("Video consistency check: Mismatch between expected file info size and real file info size" +
                          $"[route - {videoInfo.RouteId}, quality {videoInfo.Quality}, " +
                          $"expected size - {videoInfo.Size}, real size {fileInfo.Length}]");

            return videoInfo.Size == fileInfo.Length;
        }

        public string GetVideoFilePath(int routeId)
        {
            // The finished video has a fixed name in the per-route directory, and the temp files
            // sit in the same directory.
            return Path.Combine(dao.GetVideoDir(routeId), "video.mp4");
        }
  
        private bool ContainsTempVideoFile(int routeId)
        {
            return GetVideoTmpFilePath(routeId).Length != 0;
        }

        private string[] GetVideoTmpFilePath(int routeId)
        {
            // Any file whose name contains ".part" counts as a temp file.
            return Directory.GetFiles(dao.GetVideoDir(routeId), "*" + TempExtension + "*");
        }

        [CanBeNull]
        private VideoDownloadData GetVideoDownloadData(int routeId)
        {
            videoData.TryGetValue(routeId, out var videoDownloadData);
            return videoDownloadData;
        }

        /// <summary>
        /// The order matters: a success reports the full expected Size, a running download asks the
        /// live downloader, and everything else (paused, failed, restored by Init) falls back to
        /// the temp file size on disk.
        /// </summary>
        private long GetVideoDownloadedBytes(int routeId)
        {
            var videoInfo = GetVideoInfo(routeId);
            if (videoInfo == null)
                return 0;            
            
            var videoDownloadData = GetVideoDownloadData(routeId);
            if (videoDownloadData == null)
                return 0;
            
            var result = videoDownloadData.Result;
            if (result is {IsSuccess: true})
                return videoInfo.Size;

            if (videoDownloadData.Running && videoDownloadData.Downloader != null)
                return videoDownloadData.Downloader.DownloadedBytes;
            
            return GetVideoTempFileSize(routeId);
        }
        
        private long GetVideoTempFileSize(int routeId)
        {
            try
            {
                // Lengths of all matching temp files are summed; any exception, such as a missing
                // directory, is logged as a warning and yields 0.
                return GetVideoTmpFilePath(routeId).Sum(file => new FileInfo(file).Length);
            }
            catch(Exception e)
            {
                log.Warn(e, "Cannot count sum of temp file for route id: " + routeId);
                return 0;
            }

        }

        private RouteVideoInfo CreateVideoInfo(int routeId, RouteVideoData routeVideoData, SportFlags sports, string name)
        {
            var result = new RouteVideoInfo
            {
                RouteId = routeId,
                Url = routeVideoData.Url,
                Name = name,
                Size = routeVideoData.Size,
                Quality = routeVideoData.Quality,
                OpticalFlow = routeVideoData.IsOFlow,
                Sports = sports,
            };
            return result;
        }

        /// <summary>
        /// Running is true only from the downloader's start until its await returns, and Paused
        /// records whether the last cancel was a pause. Downloader and CancellationTokenSource are
        /// null for entries rebuilt by Init.
        /// </summary>
        private class VideoDownloadData
        {
            public RouteVideoInfo Info;
            public DownloaderResult Result;
            public bool Paused;
            public bool Running;
            public IFileDownloader Downloader;
            public CancellationTokenSource CancellationTokenSource;
        }


    }
}
