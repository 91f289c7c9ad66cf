namespace Sydenor.Backend.Device.Trainers
{
    /// <summary>
    /// The classic trainers a speed sensor can be paired with for power from speed.
    /// </summary>
    public class TrainerManager
    {
        /// <summary>
        /// A fluid trainer of average resistance: about 100 W at 20 km/h and 350 W at 35 km/h.
        /// </summary>
        public static TrainerData Generic { get; } = new TrainerData
        {
            Id = 0,
            Brand = "Generic",
            Name = "Fluid Trainer",
            C1 = 2.5,
            C2 = 0,
            C3 = 0.0061
        };
    }
}
