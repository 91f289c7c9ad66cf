using System;
using AiUnity.NLog.Core;
using PeldaRia.Utils.Clocks;
using Sydenor.UI.Video;
using PeldaRia.Logging;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Training.Monitoring {
    /// <summary>
    /// 	Collect app and video frame monitoring info, and send it when the activity is done.
    /// </summary>
    public class TrainingFrameRateMonitoring : ITrainingFrameRateMonitoring {
        private const string EventName = "activity_framerate_event";

        #region Parameters’ name
        private const string GaActivityId = "activity_id"; // Activity GUID

        private const string GaMeasureInterval = "measure_interval_second"; // Measurement interval in sec (Number)

        private const string GaDuration = "duration_second"; // Time spent on activity in sec

        private const string GaAppStartFrames = "app_startframes_count"; // Minimum number of frames required.

        private const string GaAppMinFramesInInterval = "app_intervalframes_count"; // Minimum number of frames required during measurement intervals.

        private const string GaAppLoadSeconds = "app_start_second";
        private const string GaAppBlockedSecond = "app_blocked_second"; // App blocking total duration in sec
        private const string GaAppBlockedCount = "app_blocked_count"; // Number of app blockages
        private const string GaAppDelayedCount = "app_delayed_count"; // Number of app delays

        private const string GaVideoIgnoreGap = "video_ignoreframegap_count"; // Video frame gap to ignore
        private const string GaVideoPlayerName = "video_player_name"; // Video playback component identifier

        private const string GaVideoLoadSeconds = "video_start_second";
        private const string GaVideoDelayedCount = "video_delayed_count"; // Number of video delays

        private const string GaVideoUniqueDelayedCount = "video_unique_delayed_count"; // Number of unique video delays

        private const string GaVideoUniqueFreezedCount = "video_unique_freezed_count"; // Number of unique video freezes

        private const string GaVideoFailedLoading = "video_failed_loading"; // Loading video is failed?

        /// <summary>
        /// True if the video was downloaded or copied and loaded from local storage.
        /// </summary>
        private const string GaVideoIsDownloaded = "video_is_downloaded";
        #endregion Parameters’ name

        #region Private Variables
        private static readonly NLogger Log = SydenorLogger.GetLogger();

        private readonly IAnalyticEventDataCollector eventDataCollector;
        private readonly IClock clock;

        private readonly TimeSpan start;
        private TimeSpan lastClock = TimeSpan.Zero;

        private TimeSpan appStarted = TimeSpan.Zero;
        private int appFrameDelayed;
        private int appFrameBlocked;
        private TimeSpan appBlockedTime = TimeSpan.Zero;
        private long appLastFrame = -1;

        private TimeSpan videoStarted = TimeSpan.Zero;
        private float lastExpectedVideoFrame;
        private float lastVideoFrame;
        private TimeSpan lastVideoFrameTime;
        private bool isInDelayedState;
        private bool isInFreezedState;
        private bool videoFailedLoading = true;

        private int videoDelayedCount;
        private int videoUniqueDelayedCount;
        private int videoUniqueFreezedCount;
        #endregion Private Variables

        #region Public Variables
        public bool VideoIsDownloaded { get; set; }
        #endregion

        #region Internal Variables
        internal readonly int AppMinimumFramesInInterval = 10;
        internal readonly int VideoIgnoreFrameGap = 100;
        internal readonly TimeSpan MeasureInterval = TimeSpan.FromSeconds(1);
        #endregion Internal Variables

        #region Internal Default Values
        internal const int AppStartFramesCount = 1;
        internal const int VideoSkipGap = 100;
        #endregion Internal Default Values

        #region Constructor
        /// <summary>
        /// Config values of zero mean "not set", so the built-in defaults (10 frames per interval,
        /// gap of 100 video frames) stay in effect; any other value, even a negative one, replaces
        /// them.
        /// </summary>
        public TrainingFrameRateMonitoring(IAnalyticEventManager analyticEventManager, IClock clock) {
            this.clock = clock ?? throw new ArgumentException("IClock is null in TrainingFrameRateMonitoring.");
            this.start = clock.Now;

            eventDataCollector = analyticEventManager?.CreateEventDataCollector(EventName) ?? throw new ArgumentNullException(nameof(analyticEventManager));

            int configAppFrames = AppConfig.MonitoringAppFramesPerSecond;
            if (configAppFrames != 0) AppMinimumFramesInInterval = configAppFrames;

            int configVideoFrames = AppConfig.MonitoringVideoFramesIgnoreGap;
            if (configVideoFrames != 0) VideoIgnoreFrameGap = configVideoFrames;
        }
        #endregion Constructor

        #region Public Methods
        public void Send(Guid activityId, string videoPlayerName) {
            var duration = (clock.Now - start).TotalSeconds; // Time spent on activity -> start time and end time difference

            // [Report #4] Analytic parameters of the monitoring
            eventDataCollector.WithParameterValue(GaActivityId, activityId.ToString());
            eventDataCollector.WithParameterValue(GaMeasureInterval, MeasureInterval.TotalSeconds);
            eventDataCollector.WithParameterValue(GaDuration, duration);

            eventDataCollector.WithParameterValue(GaAppStartFrames, AppStartFramesCount);
            eventDataCollector.WithParameterValue(GaAppMinFramesInInterval, AppMinimumFramesInInterval);
            eventDataCollector.WithParameterValue(GaAppLoadSeconds, appStarted.TotalSeconds);
            eventDataCollector.WithParameterValue(GaAppBlockedSecond, appBlockedTime.TotalSeconds);
            eventDataCollector.WithParameterValue(GaAppBlockedCount, appFrameBlocked);
            eventDataCollector.WithParameterValue(GaAppDelayedCount, appFrameDelayed);

            eventDataCollector.WithParameterValue(GaVideoIgnoreGap, VideoIgnoreFrameGap);
            eventDataCollector.WithParameterValue(GaVideoPlayerName, videoPlayerName);
            eventDataCollector.WithParameterValue(GaVideoLoadSeconds, videoStarted.TotalSeconds);
            eventDataCollector.WithParameterValue(GaVideoDelayedCount, videoDelayedCount);
            eventDataCollector.WithParameterValue(GaVideoUniqueDelayedCount, videoUniqueDelayedCount);
            eventDataCollector.WithParameterValue(GaVideoUniqueFreezedCount, videoUniqueFreezedCount);
            eventDataCollector.WithParameterValue(GaVideoFailedLoading, videoFailedLoading);
            eventDataCollector.WithParameterValue(GaVideoIsDownloaded, VideoIsDownloaded);

            eventDataCollector.SendAsync();
        }

        public void CheckFrameRate(long appFrame, RouteVideo video) {
            if (video == null ||
                video.VideoPlayer == null ||
                video.VideoPlayerControl == null ||
                video.VideoPlayer.VideoRenderer == null) return;

            if (video.Rider == null) return;

            float currentFrame = video.VideoPlayer.CurrentFrame;
            float expectedFrame = video.VideoPlayerControl.VideoSyncSource.GetVideoFrameAtDistance((float)video.Rider.LapDistance);
            
            // The flag starts true and is cleared only once a "_CurrentFrame" texture appears, so
            // a video that never produced a texture is reported as failed. An exception here is
            // logged and the check is tried again on the next call.
            if (videoFailedLoading) { // Check if the video was loaded properly. If is needed to do this test more than one time. If the video failed to load we don't count the delayed frame measure.
                try {
                    if (video.VideoPlayer.VideoRenderer.material.GetTexture("_CurrentFrame") != null) {
                        videoFailedLoading = false;
                    }
                } catch (Exception e) {
                    Log.Error("Frame monitoring - Getting the video texture Failed with exception:" + e.ToString());
                }
            }
            CheckFrameRate(appFrame, video.VideoPlayer.IsPaused, currentFrame, expectedFrame);
        }
        #endregion Public Methods

        #region Internal
        /// <summary>
        /// Samples at most once per MeasureInterval. lastClock starts at zero, so the first call
        /// always samples, and it is updated only after both checks so the blocked-time sum can use
        /// the previous sample time.
        /// </summary>
        internal void CheckFrameRate(long appFrame, bool videoIsPaused, float videoFrame, float videoExpectedFrame) {
            TimeSpan now = clock.Now;
            if (now - lastClock < MeasureInterval) return;

            CheckAppFrameRate(appFrame, now);
            CheckVideoFrameOffset(videoIsPaused, videoFrame, videoExpectedFrame, now);

            lastClock = now;
        }
        #endregion Internal

        #region Private
        private void SaveTheLastValues(float currentFrame, float expectedFrame, TimeSpan now) {
            lastExpectedVideoFrame = expectedFrame;
            lastVideoFrame = currentFrame;
            lastVideoFrameTime = now;
        }

        private void CheckVideoFrameOffset(bool videoIsPaused, float currentFrame, float expectedFrame, TimeSpan now) {
            // The first sample records the load time and a baseline only. No delay can be judged
            // without a previous expected frame.
            if (videoStarted == TimeSpan.Zero) {
                // First time: The video is not started properly yet.
                videoStarted = now - start;
                SaveTheLastValues(currentFrame, expectedFrame, now);
                return;
            }

            if (videoIsPaused) {
                // don't know what happens, so skip it.
                SaveTheLastValues(currentFrame, expectedFrame, now);
                return;
            }

            // This compares against the fixed VideoSkipGap, not the configurable ignore gap. A
            // seek of more than 100 expected frames in one interval resets the baseline instead of
            // counting a delay.
            if (Math.Abs(expectedFrame - lastExpectedVideoFrame) > VideoSkipGap) {
                // [Special case] the video frame jumps, so reset the logic to eliminate wrong measure.
                SaveTheLastValues(currentFrame, expectedFrame, now);
                return;
            }
            // This is updated even when the frames are out of sync, so the next jump check
            // measures from the latest expected frame and not from the last in-sync one.
            lastExpectedVideoFrame = expectedFrame;

            if (Math.Abs(currentFrame - expectedFrame) <= VideoIgnoreFrameGap) {
                // [Normal case, in-sync state]
                // This is go to highest priority case.
                isInFreezedState = false;
                isInDelayedState = false;
                SaveTheLastValues(currentFrame, expectedFrame, now);
                return;
            }

            // Bale up any frame delays.
            videoDelayedCount++;
            if (Log.IsDebugEnabled) {
                Log.Debug("Frame monitoring - Video frames are delayed.");
            }

            if (!isInDelayedState) { // It was in in-sync state.
                isInDelayedState = true; // Then, go to delayed state
                videoUniqueDelayedCount++; // Count it as a unique delay.
            }

            // The last-frame values are not saved while frozen, so lastVideoFrameTime keeps the
            // time of the last change. Example: with no change for five 1-second samples, now -
            // lastVideoFrameTime reaches 5 s and one unique freeze is counted.
            if (currentFrame == lastVideoFrame) { // [Freeze case, delayed and slow-to-sync state]
                if (!isInFreezedState && (now - lastVideoFrameTime) >= TimeSpan.FromSeconds(5)) { // Any frame delays lasting over 5 seconds
                    isInFreezedState = true; // Then, go to freezed state
                    videoUniqueFreezedCount++;
                    if (Log.IsDebugEnabled) {
                        Log.Debug("Frame monitoring - Video is freezed.");
                    }
                }
            } else { // [Delayed case, keep updating]
                SaveTheLastValues(currentFrame, expectedFrame, now);
            }
        }

        /// <summary>
        /// Any frame delays over normal, non-blocking states
        /// </summary>
        private void CheckAppFrameRate(long currentFrame, TimeSpan now) {
            // The -1 sentinel makes the first sample compare the frame with itself, giving a
            // difference of 0, so nothing is counted on the first call.
            if (appLastFrame == -1) appLastFrame = currentFrame;

            // Frames below AppStartFramesCount (1) only move the baseline. App load time is taken
            // from the first sample at or after that frame.
            if (currentFrame < AppStartFramesCount) { // Counting frame NOT started yet.
                appLastFrame = currentFrame;
                return;
            }

            if (appStarted == TimeSpan.Zero) { // First time: The app is not started properly yet.
                appStarted = now - start;
            }

            long diffFrames = currentFrame - appLastFrame;
            switch (diffFrames) {
                case 0:
                    break;
                // One frame rendered across a whole interval counts as a block. The full time
                // since the previous sample is added to appBlockedTime, for example 1.2 s when
                // samples are 1.2 s apart.
                case 1:
                    appFrameBlocked++; // It seems app frame is blocked, only one frame is produced this time.
                    appBlockedTime = appBlockedTime.Add(now - lastClock);
                    if (Log.IsDebugEnabled) {
                        Log.Debug("Frame monitoring - App frames have been blocking.");
                    }
                    break;
                // Two up to AppMinimumFramesInInterval frames (2–10 by default) count as a delay.
                // More than that counts as normal. A negative difference, such as a frame counter
                // reset, falls here as well and is counted as a delay.
                default: // Any frame delays lasting over 1 second
                    if (diffFrames <= AppMinimumFramesInInterval) {
                        appFrameDelayed++;
                        if (Log.IsDebugEnabled) {
                            Log.Debug("Frame monitoring - App frames are delayed.");
                        }
                    }
                    break;
            }

            appLastFrame = currentFrame;
        }
        #endregion Private
    }
}
