/*
 * Common read view of any rider: identity, names, team and country, sport and bike, live speed and
 * training time, colors, FTP and weight, physics model and career level. Update advances the rider
 * to a training time, and GetCurrentValue reads one attribute. StartTimeOffset and NetRank are the
 * only members that can be set.
 */
using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using UnityEngine;

namespace Sydenor.Backend.Training.Riders
{
    public interface IRider
    {
        SportProfile Sport { get; }
        BikeType BikeType { get; }

        int Id { get; }
        int UserId { get; }

        string Username { get; }
        string NameShort { get; }
        string NameLong { get; }
        string Team { get; }
        string CountryCode { get; }
        UserGender Gender { get; }

        double Speed { get; }
        double TrainingTime { get; }
        double StartTimeOffset { get; set; }

        Color SkinColor { get; }
        Color UserColor { get; }

        double Ftp { get; }
        double Weight { get; }
        string AvatarUrl { get; }

        RiderPhysics PhysicalModel { get; }

        int CareerLevelIndex { get; }
        int NetRank { get; set; }

        double GetCurrentValue(SydenorAttribute attribute);

        void Update(double trainingTime);
    }
}
