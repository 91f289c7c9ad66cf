namespace Sydenor.Backend.Device.Trainers
{
    /// <summary>
    /// A classic (not smart) trainer: its name and the power curve that turns wheel speed into
    /// watts, P = C1·v + C2·v² + C3·v³ with v in km/h, at its resistance level.
    /// </summary>
    public class TrainerData
    {
        public int Id;
        public string Brand;
        public string Name;

        /// <summary>
        /// Resistance level the curve holds for; null for trainers with a single one.
        /// </summary>
        public int? ResistanceLevel;

        public double C1;
        public double C2;
        public double C3;

        public double PowerAtSpeed(double speedKmh)
        {
            if (speedKmh <= 0)
            {
                return 0;
            }

            return C1 * speedKmh + C2 * speedKmh * speedKmh + C3 * speedKmh * speedKmh * speedKmh;
        }
    }
}
