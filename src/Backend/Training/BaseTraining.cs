/*
 * Runs one training session through the Prepared, Running, Paused and Finished states, and turns
 * the main rider's data into a saved activity record. The owner calls Start, Pause, Resume and
 * Finish to drive the lifecycle, and calls Update repeatedly while the session runs. Each Update
 * refreshes the riders, throttles resistance and distance pushes to the devices, takes a periodic
 * activity backup, and reports ride data to the app-state provider. Activities are saved through
 * the legacy IActivityManager when it resolves, and otherwise through ActivityManagerNew. Saves
 * are serialized through one shared task, and import or processing messages are matched back to
 * the last save by its local id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Upload;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.ClassicTrainers;
using Sydenor.Backend.Device.LorvaVo;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Security;
using Sydenor.Backend.LorvaVo;
using Sydenor.Backend.Training.TrainingData;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Training.Timer;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Device;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Training
{
    public abstract class BaseTraining<TMainRider, TRider> : EventAggregatorSubscriber, ITraining,
        IHandle<ActivityImportRefreshedMessage>, IHandle<ActivityProcessingMessage>
        where TMainRider : TRider, IRealRider
        where TRider : IRider
    {
        /// <summary>
        /// Throttle windows measured in TotalTime: resistance is pushed at most once per second and
        /// the device distance at most once every two seconds.
        /// </summary>
        private const double MinResistanceSetInterval = 1.0; // [sec.]
        private const double MinDistanceSetInterval = 2.0; // [sec.]

        private readonly IActivityManager activityManager;
        private readonly ActivityManagerNew activityManagerNew;
        private readonly ISignalRAppStateProvider appStateProvider;

        /// <summary>
        /// Riders keyed by Id, with the main rider added in the constructor; AddRider refuses
        /// duplicate keys, so each id appears once.
        /// </summary>
        private readonly Dictionary<int, TRider> allRiders = new Dictionary<int, TRider>();

        protected readonly DeviceSetManager deviceSetManager;
        protected readonly IBuildConfig buildConfig;

        /// <summary>
        /// Server id and local id for the legacy save path; the local id is read back after each
        /// save so later saves and import messages can refer to the same record.
        /// </summary>
        private int activityId;
        private int activityLocalId;
        /// <summary>
        /// Local id for the ActivityManagerNew path; Guid.Empty means none is set, and
        /// CreateActivityNew then keeps the id produced by the builder.
        /// </summary>
        private Guid activityLocalIdNew;

        private IActivityData savedActivity;

        /// <summary>
        /// Starts completed, so the first save and any GetSavedActivity call do not wait on
        /// anything.
        /// </summary>
        private Task activitySavingTask = Task.CompletedTask;

        public bool ShouldSaveActivity { get; set; } = true;

        private int lastActivityBackupTime;

        private TrainingState state;
        private double totalTime;

        /// <summary>
        /// Starting at double.MinValue makes the first throttle check pass at once, whatever
        /// TotalTime is.
        /// </summary>
        private double LastResistanceSetTimeStamp { get; set; } = double.MinValue;

        private double LastDistanceSetTimeStamp { get; set; } = double.MinValue;

        protected Guid SessionId { get; }

        public bool AllowActivityImport { get; protected set; } = true;

        /// <summary>Raised when training state changed</summary>
        public event Action<ITraining> StateChanged = _ => { };

        /// <summary>Raised when new rider added into the struct</summary>
        public event Action<TRider> RiderAdded = _ => { };

        /// <summary>
        /// Raised when rider removed from the struct
        /// <para> &lt;int riderId&gt; </para>
        /// </summary>
        public event Action<int> RiderRemoved = _ => { };

        /// <summary> Raised when training activity saving began </summary>
        public event Action SavingActivity = () => { };

        /// <summary>
        /// Services are resolved through the IoC container here, so it must be configured before
        /// any training is created.
        /// </summary>
        protected BaseTraining(TMainRider rider, Guid trainingSessionId)
            : base(null, true)
        {
            SessionId = trainingSessionId;

            Pauses = new List<Pause>();
            Timer = new TrainingTimer();
            State = TrainingState.Prepared;

            MainRider = rider;
            allRiders.Add(MainRider.Id, MainRider);

            deviceSetManager = IoC.Get<DeviceSetManager>();
            buildConfig = IoC.Get<IBuildConfig>();
            activityManager = IoC.Get<IActivityManager>();
            activityManagerNew = IoC.Get<ActivityManagerNew>();
            appStateProvider = IoC.Get<ISignalRAppStateProvider>();
        }

        /// <summary>
        /// Information about import process of training activity
        /// </summary>
        public ActivityImportData ActivityImport { get; private set; }

        /// <summary>
        /// Training main rider
        /// </summary>
        public TMainRider MainRider { get; }

        /// <summary>
        /// All riders currently in the training
        /// </summary>
        public IEnumerable<TRider> AllRiders => allRiders.Values;

        /// <summary>
        /// Total training time
        /// </summary>
        public double TotalTime => IsFinished ? totalTime : Timer.TotalTime;

        /// <summary>
        /// Total time when the training was paused
        /// </summary>
        public double TotalPauseTime => Pauses.Sum(pause => pause.Duration);

        /// <summary>
        /// Moving time
        /// </summary>
        public double MovingTime => MainRider.TrainingTime;

        /// <summary>
        /// Filled only by Resume, one entry per completed pause; a pause still open at Finish is
        /// not recorded here.
        /// </summary>
        private List<Pause> Pauses { get; }

        public SportProfile Sport => MainRider.Sport;

        public CareerTrainingSession CareerSession => MainRider.CareerSession;

        /// <summary>
        /// The setter raises StateChanged only when the value actually changes, so assigning the
        /// same state twice notifies once.
        /// </summary>
        public TrainingState State
        {
            get => state;
            private set
            {
                if (value == state)
                {
                    return;
                }

                state = value;
                StateChanged(this);
            }
        }

        public DateTime StartTimeUtc { get; protected set; }

        public TrainingTimer Timer { get; }

        /// <summary>
        /// Time from the beggining of the training
        /// </summary>
        public double Time => Timer.Time;

        public bool IsPrepared => State == TrainingState.Prepared;

        public bool IsRunning => State == TrainingState.Running;

        public bool IsPaused => State == TrainingState.Paused;

        public bool IsFinished => State == TrainingState.Finished;

        public bool InProgress => IsRunning || IsPaused;

        private static readonly AiUnity.NLog.Core.NLogger log = SydenorLogger.GetLogger();

        public int MinActivityDuration => DefaultActivityMinDuration;

        /// <summary>
        /// Activity which takes less time than this won't be saved
        /// </summary>
        public const int DefaultActivityMinDuration = 30;

        /// <summary>
        /// Valid only from Prepared, and returns false otherwise; the start time and timer are set
        /// before the state changes, so StateChanged handlers already see them.
        /// </summary>
        public virtual bool Start()
        {
            if (!IsPrepared)
            {
                return false;
            }

            StartTimeUtc = DateTime.UtcNow;
            Timer.Start();

            State = TrainingState.Running;

            deviceSetManager.StartTraining();
            CareerSession?.Start();

            return true;
        }

        /// <summary>
        /// Valid only while Running; the timer is paused before the state changes and before the
        /// devices are told to pause.
        /// </summary>
        public bool Pause()
        {
            if (!IsRunning)
            {
                return false;
            }

            Timer.Pause();
            State = TrainingState.Paused;

            deviceSetManager.PauseTraining();

            return true;
        }

        /// <summary>
        /// Builds the Pause record from the timer before resuming it, because Timer.TotalTime keeps
        /// growing while paused and the difference gives the pause length.
        /// </summary>
        public bool Resume()
        {
            if (!IsPaused)
            {
                return false;
            }

            double pauseTime = Timer.LastPauseTime;
            double pauseStartOffsetTotalTime = Timer.LastPauseTotalTime;
            // Example: paused at total time 120 s and resumed at 150 s gives a duration of 30 s.
            double pauseDuration = Timer.TotalTime - Timer.LastPauseTotalTime;
            Pause pause = new Pause(pauseTime, pauseStartOffsetTotalTime, pauseDuration);
            Pauses.Add(pause);
            Timer.Resume();

            State = TrainingState.Running;
            // Resets each moving-average window for which the pause exceeds 10% of its size; a 20
            // s pause resets a 60 s window (0.33) but not a 300 s one (0.067).
            MainRider.ResetMovingAverageStats(wSize => pauseDuration / wSize > 0.1);

            deviceSetManager.ResumeTraining();

            return true;
        }

        /// <summary>
        /// Allowed from Running or Paused. TotalTime is frozen into the field first, and after the
        /// state becomes Finished the TotalTime property returns that field instead of the timer.
        /// </summary>
        public bool Finish()
        {
            if (!IsRunning && !IsPaused)
            {
                return false;
            }

            totalTime = Timer.TotalTime;
            Timer.Pause();
            State = TrainingState.Finished;

            deviceSetManager.StopTraining();

            MainRider.Finish(Time);
            CareerSession?.Terminate();

            // Sessions shorter than MinActivityDuration (30 s of Time) are not saved. The final
            // save passes AllowActivityImport, so it also starts the import or upload, and it is
            // not awaited.
            if (Time >= MinActivityDuration)
            {
                _ = SaveActivity(AllowActivityImport);
            }

            return true;
        }

        /// <summary>
        /// Ignores messages for other local ids. On success it stores the server id and clears the
        /// local id, so the next CreateActivity carries the server Id and LocalId 0.
        /// </summary>
        void IHandle<ActivityImportRefreshedMessage>.Handle(ActivityImportRefreshedMessage message)
        {
            if (activityLocalId != message.LocalId)
            {
                return;
            }

            ActivityImport = message.Import;
            if (message.Import.State == ActivityImportState.Success)
            {
                activityId = message.ActivityId;
                activityLocalId = 0;
            }
        }

        /// <summary>
        /// Same matching as the legacy handler, keyed by Guid. On success the id is cleared to
        /// Guid.Empty, so later saves stop overriding the builder's LocalId.
        /// </summary>
        void IHandle<ActivityProcessingMessage>.Handle(ActivityProcessingMessage message)
        {
            if (activityLocalIdNew != message.ActivityLocalId)
            {
                return;
            }

            ActivityImport = new ActivityImportData { State = message.State, Id = message.ActivityId };
            if (message.State == ActivityImportState.Success)
            {
                activityLocalIdNew = Guid.Empty;
            }
        }

        /// <summary>
        /// Measured in TotalTime, which includes pauses, and checked only while the training is
        /// Running or Paused.
        /// </summary>
        private bool ShouldUpdateResistance()
        {
            if (!InProgress)
            {
                return false;
            }

            return TotalTime - LastResistanceSetTimeStamp >= MinResistanceSetInterval;
        }

        /// <summary>
        /// Virtual so derived trainings can change when the device distance is pushed.
        /// </summary>
        protected virtual bool ShouldUpdateDistance()
        {
            if (!InProgress)
            {
                return false;
            }

            return TotalTime - LastDistanceSetTimeStamp >= MinDistanceSetInterval;
        }

        public Lap Lap() => MainRider.Lap(Time, TotalTime);

        /// <summary>
        /// Riders are updated first, so the resistance, distance and backup steps work from this
        /// tick's data. The provider call is null-conditional and is skipped when none resolved.
        /// </summary>
        public virtual void Update()
        {
            UpdateRiders();

            // The timestamp advances only when UpdateResistance reports success, so a failed or
            // skipped attempt is retried on the next Update.
            if (ShouldUpdateResistance() && UpdateResistance())
            {
                LastResistanceSetTimeStamp = TotalTime;
            }

            UpdateDistanceToDeviceIfNeeded();

            // Runs on every Update whatever the state; CreateActivity returns null while Prepared,
            // so no record is written before Start.
            BackupActivityIfNeeded();

            appStateProvider?.UpdateTrainingRideData(this);
        }

        /// <summary>
        /// The base class updates only the main rider, and only while in progress; derived
        /// trainings that add riders override this.
        /// </summary>
        protected virtual void UpdateRiders()
        {
            if (!InProgress)
            {
                return;
            }

            double time = Time;
            MainRider.Update(time);
        }

        /// <summary>
        /// Null riders and ids already present are ignored silently, and RiderAdded is not raised
        /// for them.
        /// </summary>
        protected virtual void AddRider(TRider rider)
        {
            if (rider == null || allRiders.ContainsKey(rider.Id))
            {
                return;
            }

            allRiders.Add(rider.Id, rider);
            RiderAdded(rider);
        }

        /// <summary>
        /// RiderRemoved fires only if the id was actually present.
        /// </summary>
        protected void RemoveRider(int riderId)
        {
            if (allRiders.Remove(riderId))
            {
                RiderRemoved(riderId);
            }
        }

        /// <summary>
        /// Only cycling with a resistance controller in the bike device set is handled; every other
        /// case returns false, so the throttle timestamp stays unchanged.
        /// </summary>
        private bool UpdateResistance()
        {
            if (Sport == SportProfile.Cycling)
            {
                if (deviceSetManager.BikeDeviceSet?.ResistanceController != null)
                {
                    return UpdateResistanceCycling(deviceSetManager.BikeDeviceSet.ResistanceController);
                }
            }

            return false;
        }

        protected abstract bool UpdateResistanceCycling([NotNull] ResistanceController controller);

        private void UpdateDistanceToDeviceIfNeeded()
        {
            if (!buildConfig.IsLorvavoApp)
            {
                return;
            }

            if (!ShouldUpdateDistance())
            {
                return;
            }

            // The timestamp is advanced even when no LorvaVo device is found, so the lookup
            // repeats only every two seconds.
            LorvaVoDevice tgDevice = deviceSetManager.DeviceSet.GetSources().FirstOrDefault(d => d is LorvaVoDevice) as LorvaVoDevice;
            if (tgDevice != null)
            {
                tgDevice.SetDistanceToDevice(MainRider.ActivityDistance);
            }

            LastDistanceSetTimeStamp = TotalTime;
        }

        /// <summary>
        /// Passes the ids currently in use to IdGenerator.
        /// </summary>
        protected int GenerateRiderId()
            => IdGenerator.GenerateId(allRiders.Keys);

        #region Activity

        /// <summary>
        /// Every 30 seconds save an activity for the current training.
        /// It should not be imported.
        /// </summary>
        private void BackupActivityIfNeeded()
        {
            // Compares whole seconds of Time. With the last backup at 0, Time 30.9 gives 30 - 30 =
            // 0, which is not below 0, while Time 31 gives 1, so a backup runs and 31 is stored.
            if (lastActivityBackupTime < (int)Time - ActivityBackupInterval)
            {
                _ = SaveActivity();
                lastActivityBackupTime = (int)Time;
            }
        }

        private const int ActivityBackupInterval = 30; // [sec.]

        /// <summary>
        /// Returns null in non-debug builds when the rider used simulators, and whenever the
        /// training has not started; callers treat null as nothing to save.
        /// </summary>
        public virtual ActivityData CreateActivity()
        {
            if (!buildConfig.IsDebug && MainRider.UsedSimulators)
            {
                return null;
            }

            if (State == TrainingState.Prepared)
            {
                return null;
            }

            ActivityData activity = new ActivityData
            {
                LocalId = activityLocalId,
                Id = activityId,
                UserId = MainRider.UserId,
                ActivityType = ActivityPhase.Normal,

                StartTimeUtc = StartTimeUtc,
                Distance = MainRider.Distance,
                TotalTime = TotalTime
            };

            SetSportIdToActivityData(activity);
            SetDeviceNameToActivityData(activity);
            SetCurrentFormulaToActivityData(activity);
            SetLapsToActivityData(activity);
            SetPausesToActivityData(activity);
            SetStatisticsToActivityData(activity);
            SetTimeSeriesToActivityData(activity);
            SetCareerInfo(activity);

            return activity;
        }

        public ActivityDataNew CreateActivityNew()
        {
            if (!buildConfig.IsDebug && MainRider.UsedSimulators)
            {
                return null;
            }

            if (State == TrainingState.Prepared)
            {
                return null;
            }

            var activity = SetUpActivityDataBuilder().Build();

            // Carries the LocalId recorded by the previous save into this record; if no save has
            // finished yet, or the id was cleared after a successful import, the builder's LocalId
            // stays.
            if (activityLocalIdNew != default)
            {
                activity.LocalId = activityLocalIdNew;
            }

            return activity;
        }

        /// <summary>
        /// Virtual so derived trainings can add to the builder; career info is added only for
        /// cycling.
        /// </summary>
        protected virtual ActivityDataBuilder SetUpActivityDataBuilder()
        {
            var user = IoC.Get<IUserManager>().GetUser();
            var builder = new ActivityDataBuilder(SessionId, StartTimeUtc, user, MainRider.CareerFtp, TotalTime, MainRider.TrainingTime, MainRider.Distance);
            builder.SetSport(Sport, MainRider.BikeType)
                .SetTimeSeries(MainRider.SamplesBuffers)
                .SetPauses(Pauses)
                .SetLaps(MainRider.Laps)
                .SetSensors(deviceSetManager.DeviceSet);

            if (Sport == SportProfile.Cycling)
            {
                builder.SetCareerInfo(MainRider.PedallingPoints, MainRider.EstimatedFtp, StartTimeUtc, MainRider.ActivityDistance);
            }

            return builder;
        }

        /// <summary>
        /// Every sport other than Running is recorded as ErgoCycling.
        /// </summary>
        private void SetSportIdToActivityData(ActivityData activity)
        {
            if (Sport == SportProfile.Running)
            {
                activity.SportId = ActivitySportId.ErgoRunning;
                return;
            }

            activity.SportId = ActivitySportId.ErgoCycling;
        }

        /// <summary>
        /// CurrentFormula is false only when power is estimated by a SpeedToPowerDevice.
        /// </summary>
        private void SetCurrentFormulaToActivityData(ActivityData activity)
        {
            bool speedToPowerFormula = deviceSetManager.BikeDeviceSet?.PowerSource is SpeedToPowerDevice;
            activity.CurrentFormula = !speedToPowerFormula;
        }

        /// <summary>
        /// The checksum covers the start time in Unix seconds, the pedalling points truncated to
        /// int, and the activity distance, the same values written or implied in the record.
        /// </summary>
        private void SetCareerInfo(ActivityData activity)
        {
            long startTime = ((DateTimeOffset)activity.StartTimeUtc).ToUnixTimeSeconds();
            activity.CareerInfo = new ActivityCareerInfoData
            {
                SydenorPoints = (int)MainRider.PedallingPoints,
                CareerFtp = MainRider.EstimatedFtp,
                SydenorPointsChecksum = SydenorPointsSecurity.CalculateChecksum(startTime, (int)MainRider.PedallingPoints, MainRider.ActivityDistance)
            };
        }

        /// <summary>
        /// Copy series of data from all buffers into activity.
        /// </summary>
        /// <param name="activity">Activity.</param>
        private void SetTimeSeriesToActivityData(ActivityData activity)
        {
            activity.Timeseries = new Dictionary<SydenorAttribute, List<double>>();

            foreach (KeyValuePair<SydenorAttribute, ActivityValuesBuffer> buffer in MainRider.SamplesBuffers)
            {
                List<double> series = buffer.Value.Samples.ToList();
                activity.Timeseries.Add(buffer.Key, series);
            }
        }

        /// <summary>
        /// The bike set takes priority over the run set; only one of the two fills Statistic.
        /// </summary>
        private void SetStatisticsToActivityData(ActivityData activity)
        {
            BikeDeviceSet setForCycling = deviceSetManager.BikeDeviceSet;
            RunDeviceSet setForRunning = deviceSetManager.RunDeviceSet;
            if (setForCycling != null)
            {
                activity.Statistic = new ActivityStatisticData
                {
                    IsAR = true,
                    PowerSource = SourceDevices2StringArray(setForCycling.PowerSource),
                    ResistanceSource = setForCycling.ResistanceController?.Device.Address,
                    HeartRateSource = SourceDevices2StringArray(setForCycling.HeartRateSource),
                    CadenceSource = SourceDevices2StringArray(setForCycling.CadenceSource),
                    IsSpeedToPower = setForCycling.IsPowerFromSpeed,
                    Sensors = new List<ActivityStatisticSensorData>()
                };
            }
            else if (setForRunning != null)
            {
                activity.Statistic = new ActivityStatisticData
                {
                    IsAR = true,
                    SpeedSource = SourceDevices2StringArray(setForRunning.SpeedSource),
                    HeartRateSource = SourceDevices2StringArray(setForRunning.HeartRateSource),
                    CadenceSource = SourceDevices2StringArray(setForRunning.CadenceSource),
                    Sensors = new List<ActivityStatisticSensorData>()
                };
            }

            // Adds one sensor entry per source device in the current device set; a Battery of -1
            // stands for a battery level the device did not report.
            foreach (BaseDevice device in deviceSetManager.DeviceSet.SourceDevices)
            {
                activity.Statistic.Sensors.Add(new ActivityStatisticSensorData
                {
                    DeviceName = device.Name,
                    IsTrainer = device.DeviceInfo.SupportedSourceTypes.HasFlag(DeviceSourceType.CyclingControllable),
                    Protocol = device.DeviceInfo.Interface.ToString(),
                    Manufacturer = device.DeviceInfo.Manufacturer,
                    Battery = device.DeviceHwData.Battery ?? -1,
                    FwRevision = device.DeviceHwData.FwRevision,
                    HwRevision = device.DeviceHwData.HwRevision,
                    SwRevision = device.DeviceHwData.SwRevision,
                    Model = device.DeviceHwData.Model,
                    Serial = device.DeviceHwData.Serial,
                    Location = device.DeviceHwData.Location,
                    Id = device.DeviceInfo.Address,
                    Attributes = device.SupportedAttributes.Select(x => (int)x).ToArray()
                });
            }
        }

        /// <summary>
        /// Returns null rather than an empty array when there is no source.
        /// </summary>
        private static string[] SourceDevices2StringArray(ISourceDevice source)
            => source?.SourceDevices.Select(x => x.Address).ToArray();

        /// <summary>
        /// Pauses are stored by their moving-time start offset and duration.
        /// </summary>
        private void SetPausesToActivityData(ActivityData activity)
        {
            activity.Pauses = new List<ActivityPauseData>();
            foreach (Pause pause in Pauses)
            {
                activity.Pauses.Add(new ActivityPauseData(pause.StartOffsetMovingTime, pause.Duration));
            }
        }

        private void SetLapsToActivityData(ActivityData activity)
        {
            activity.Laps = new List<ActivityLapData>();
            foreach (Lap lap in MainRider.Laps)
            {
                activity.Laps.Add(new ActivityLapData(lap.Name,
                    lap.StartOffsetMovingTime, lap.EndOffsetMovingTime,
                    lap.StartDistance, lap.EndDistance));
            }
        }

        /// <summary>
        /// Name priority: the resistance controller's device, then the first power source device,
        /// then the first running speed source device; if none exists, the name is left unset and a
        /// warning is logged.
        /// </summary>
        private void SetDeviceNameToActivityData(ActivityData activity)
        {
            if (deviceSetManager.BikeDeviceSet?.ResistanceController != null)
            {
                activity.DeviceName = deviceSetManager.BikeDeviceSet.ResistanceController.Device.Name;
            }
            else if (deviceSetManager.BikeDeviceSet?.PowerSource != null)
            {
                activity.DeviceName = deviceSetManager.BikeDeviceSet.PowerSource.SourceDevices.First().Name;
            }
            else if (deviceSetManager.RunDeviceSet?.SpeedSource != null)
            {
                activity.DeviceName = deviceSetManager.RunDeviceSet.SpeedSource.SourceDevices.First().Name;
            }
            else
            {
                log.Warn("No device to set activity device name from");
            }
        }

        /// <summary>
        /// The legacy manager is chosen when it resolved, and the new one only if it did not.
        /// SavingActivity fires after the save has been queued, and for import saves only after the
        /// save finished and the import or upload started.
        /// </summary>
        private async Task SaveActivity(bool startImport = false)
        {
            if (!ShouldSaveActivity)
            {
                return;
            }

            // When neither manager resolved, the method logs and throws, which faults the returned
            // task.
            if (activityManager != null)
            {
                await SaveActivityOld(startImport);
            }
            else if (activityManagerNew != null)
            {
                await SaveActivityNew(startImport);
            }
            else
            {
                log.Error("No activity manager specified!");
                throw new NullReferenceException("No activity manager specified!");
            }

            SavingActivity?.Invoke();
        }

        /// <summary>
        /// Waits for a save in progress; a failed one is logged so that it doesn't stop the next.
        /// </summary>
        private async Task WaitForPreviousSave()
        {
            try
            {
                await activitySavingTask;
            }
            catch (Exception e)
            {
                log.Error("Previous activity save failed: " + e.Message);
            }
        }

        /// <summary>
        /// Nothing is saved when TgManager.IsB2BGuest() is true.
        /// </summary>
        private async Task SaveActivityNew(bool startImport = false)
        {
            if (TgManager.IsB2BGuest())
            {
                return;
            }

            await WaitForPreviousSave();
            ActivityDataNew activity = CreateActivityNew();
            if (activity == null)
            {
                return;
            }

            // The save runs on the thread pool, and the local id and savedActivity are set only
            // after Save returns. Storing the task lets the next save and GetSavedActivity wait
            // for it.
            activitySavingTask = Task.Run(() =>
            {
                activityManagerNew.Save(activity);
                activityLocalIdNew = activity.LocalId;
                savedActivity = activity;
            });

            // Backups return without awaiting the save; only the import path waits so the upload
            // sees the stored record.
            if (!startImport)
            {
                return;
            }

            await activitySavingTask;
            ActivityImport = null;
            activityManagerNew.UploadActivity(activity, CancellationToken.None);
        }

        /// <summary>
        /// Mirrors SaveActivityNew for the legacy manager, including the B2B guest early return.
        /// </summary>
        private async Task SaveActivityOld(bool startImport = false)
        {
            if (TgManager.IsB2BGuest())
            {
                return;
            }

            // if there is already process of saving activity, it is awaitted to avoid 2 simultaneous saving
            await WaitForPreviousSave();
            ActivityData activity = CreateActivity();
            if (activity == null)
            {
                return;
            }

            activitySavingTask = Task.Run(() =>
            {
                activityManager.Save(activity);
                activityLocalId = activity.LocalId;
                savedActivity = activity;
            });

            if (!startImport)
            {
                return;
            }

            // After the save completes, activityId and ActivityImport are reset, so state from any
            // earlier import does not carry into this one.
            await activitySavingTask;
            activityId = 0;
            ActivityImport = null;
            activityManager.StartImport(activity);
        }

        /// <summary>
        /// Waits for the latest save and returns the last record it stored; this is null if no save
        /// has completed, and a failure of that save is rethrown.
        /// </summary>
        public async Task<IActivityData> GetSavedActivity()
        {
            await activitySavingTask;
            return savedActivity;
        }

        #endregion
    }
}
