namespace Sydenor.Backend.Utils.Training
{
    /// <summary>
    /// A workout-specific subtype that adds no members and passes all three values to the base
    /// exception.
    /// </summary>
    public class EnterWorkoutException : EnterTrainingOrWatchException
    {
        public EnterWorkoutException(FailReason reason, string message, string localizedDescription) : base(reason, message, localizedDescription)
        {
        }
    }
}
