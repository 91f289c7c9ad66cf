/*
 * Collects analytics for one training through setters for flags, durations, power availability and
 * training data. Send then emits the result, along with whether an activity was created.
 */
namespace Sydenor.Backend.Training.Analytics
{
    public interface ITrainingAnalytics
    {
        void SetExecutedByTutorial(bool byTutorial);
        void SetTrainingPartSkipped(bool skipped);
        void SetDraftingEnabled(bool isDraftingEnabled);
        void SetCancelledByUser(bool wasCanceled);

        void SetWarmupDuration(double duration);

        void SetCooldownDuration(double duration);

        void SetPowerAvailable(double value);

        void SetAutoPauseEnabled(bool value);

        /// <summary>
        /// Takes the training as IAnalyticTraining together with the frame count at its end.
        /// </summary>
        void SetTrainingData(IAnalyticTraining training, int endFrameCount);

        void SetEventReenter();

        void SetAutoCameraEnabled(bool wasEnabled);

        void Send(bool isActivityCreated);
    }
}
