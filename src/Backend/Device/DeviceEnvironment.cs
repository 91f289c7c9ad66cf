using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// The rider and bike that the devices simulate resistance for; one instance for the app,
    /// kept up to date by the device set manager and the bike choice.
    /// </summary>
    public class DeviceEnvironment : IDeviceEnvironment
    {
        public const double DefaultUserWeight = 75;
        public const double DefaultWheelCircumference = 2.105;
        public const double DefaultRollingResistanceCoefficient = 0.004;

        private static readonly DeviceEnvironment Instance = new DeviceEnvironment();

        private DeviceEnvironment()
        {
        }

        public static DeviceEnvironment GetInstance() => Instance;

        public SportProfile SportProfile { get; set; } = SportProfile.Cycling;

        /// <summary>
        /// Kilograms.
        /// </summary>
        public double UserWeight { get; set; } = DefaultUserWeight;

        /// <summary>
        /// Kilograms.
        /// </summary>
        public double BikeWeight { get; set; } = BikeTypeExtension.RoadBikeWeight;

        /// <summary>
        /// Metres.
        /// </summary>
        public double WheelCircumference { get; set; } = DefaultWheelCircumference;

        public double TotalWeight => UserWeight + BikeWeight;

        /// <summary>
        /// Metres per second, head wind positive.
        /// </summary>
        public double WindSpeed { get; set; }

        public double RollingResistanceCoefficient { get; set; } = DefaultRollingResistanceCoefficient;
    }
}
