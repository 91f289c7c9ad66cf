namespace Sydenor.Backend.Training.Physics
{
    /// <summary>
    /// Forces against a rider's motion, in newtons. Gravity is negative downhill, where it pushes
    /// the rider on.
    /// </summary>
    public readonly struct OpposingForce
    {
        public OpposingForce(double drag, double rollingResistance, double gravity)
        {
            Drag = drag;
            RollingResistance = rollingResistance;
            Gravity = gravity;
        }

        public double Drag { get; }

        public double RollingResistance { get; }

        public double Gravity { get; }

        public double Total => Drag + RollingResistance + Gravity;
    }
}
