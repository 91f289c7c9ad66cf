/*
 * Describes a training session with a four-state lifecycle, Prepared, Running, Paused and
 * Finished, driven by Start, Pause, Resume and Finish, each returning a bool. StateChanged passes
 * the training itself to listeners. It also exposes timing, sport, the career session and activity
 * import data, and builds activity records in two formats.
 */
using System;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Training.Timer;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.User.Settings;
using System.Threading.Tasks;

namespace Sydenor.Backend.Training
{
    public enum TrainingState
    {
        Prepared,
        Running,
        Paused,
        Finished,
    }

    public interface ITraining
    {
        event Action<ITraining> StateChanged;
        
        SportProfile Sport { get; }

        TrainingState State { get; }
        
        DateTime StartTimeUtc { get; }
        
        TrainingTimer Timer { get; }

        ActivityImportData ActivityImport { get; }

        double Time { get; }

        bool IsPrepared { get; }

        bool IsRunning { get; }

        bool IsPaused { get; }

        bool IsFinished { get; }

        bool InProgress { get; }
        
        int MinActivityDuration { get; }

        CareerTrainingSession CareerSession { get; }

        bool AllowActivityImport { get; }

        bool Start();

        bool Pause();

        bool Resume();

        bool Finish();

        ActivityData CreateActivity();
        
        ActivityDataNew CreateActivityNew();

        /// <summary>
        /// The only asynchronous member; it returns the saved activity through the IActivityData
        /// interface.
        /// </summary>
        Task<IActivityData> GetSavedActivity();
    }
}
