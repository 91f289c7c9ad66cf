namespace Sydenor.Backend.Training.Timer
{
    /// <summary>
    /// Clock of one training, in seconds of the engine's unscaled frame time, so a host that
    /// advances the engine's time fast also speeds up the training. Time leaves out the pauses,
    /// TotalTime counts them. Both are 0 before Start.
    /// </summary>
    public class TrainingTimer
    {
        private bool started;
        private bool paused;
        private double startTimestamp;
        private double pauseTimestamp;
        private double pausedDuration;

        private static double Now => UnityEngine.Time.unscaledTime;

        public double TotalTime => started ? Now - startTimestamp : 0;

        public double Time
        {
            get
            {
                if (!started)
                {
                    return 0;
                }

                return (paused ? pauseTimestamp : Now) - startTimestamp - pausedDuration;
            }
        }

        /// <summary>
        /// Time at which the last pause began.
        /// </summary>
        public double LastPauseTime { get; private set; }

        /// <summary>
        /// TotalTime at which the last pause began.
        /// </summary>
        public double LastPauseTotalTime { get; private set; }

        public void Start()
        {
            if (started)
            {
                return;
            }

            started = true;
            paused = false;
            startTimestamp = Now;
            pausedDuration = 0;
        }

        public void Pause()
        {
            if (!started || paused)
            {
                return;
            }

            LastPauseTime = Time;
            LastPauseTotalTime = TotalTime;
            pauseTimestamp = Now;
            paused = true;
        }

        public void Resume()
        {
            if (!started || !paused)
            {
                return;
            }

            pausedDuration += Now - pauseTimestamp;
            paused = false;
        }
    }
}
