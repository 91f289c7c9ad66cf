/*
 * Read-only physical context for devices: sport profile, weights, wheel circumference, wind speed
 * and rolling resistance, all doubles except the profile.
 */
namespace Sydenor.Backend.Device
{
    using Backend.User.Settings;

    public interface IDeviceEnvironment
    {
        SportProfile SportProfile { get; }

        double UserWeight { get; }
        double BikeWeight { get; }
        double WheelCircumference { get; }

        double TotalWeight { get; }

        double WindSpeed { get; }

        double RollingResistanceCoefficient { get; }
    }
}
