using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using UnityEngine;

namespace Sydenor.Backend.Training.Riders
{
    /// <summary>
    /// Base of every rider in a ride. Update takes the training time; a subclass moves the rider
    /// in UpdateCurrentValues from the frame's time step and the training time step, which is 0
    /// while the training is paused.
    /// </summary>
    public abstract class Rider : IRider
    {
        protected int riderId;

        protected Rider(RiderSettings settings)
        {
            Sport = settings.Sport;
            BikeType = settings.BikeType;
            Weight = settings.Weight;
            PhysicalModel = new RiderPhysics(settings.Weight, settings.BikeType);
        }

        public SportProfile Sport { get; }

        public BikeType BikeType { get; }

        public int Id => riderId;

        public int UserId { get; protected set; }

        public string Username { get; protected set; }

        public virtual string NameShort => Username;

        public virtual string NameLong => Username;

        public string Team { get; protected set; }

        public string CountryCode { get; protected set; }

        public UserGender Gender { get; protected set; }

        /// <summary>
        /// m/s.
        /// </summary>
        public double Speed { get; protected set; }

        /// <summary>
        /// Training time of the last Update.
        /// </summary>
        public double TrainingTime { get; private set; }

        public double StartTimeOffset { get; set; }

        public Color SkinColor { get; protected set; } = Color.white;

        public Color UserColor { get; protected set; } = Color.white;

        public double Ftp { get; protected set; }

        /// <summary>
        /// Kilograms, rider only.
        /// </summary>
        public double Weight { get; protected set; }

        public string AvatarUrl { get; protected set; }

        public RiderPhysics PhysicalModel { get; }

        public int CareerLevelIndex { get; protected set; }

        public int NetRank { get; set; }

        public virtual bool SupportAttribute(SydenorAttribute attribute) => false;

        public virtual double GetCurrentValue(SydenorAttribute attribute)
        {
            return attribute == SydenorAttribute.Speed ? Speed : double.NaN;
        }

        public virtual void Update(double trainingTime)
        {
            var deltaTrainingTime = trainingTime - TrainingTime;
            TrainingTime = trainingTime;
            UpdateCurrentValues(Time.unscaledDeltaTime, deltaTrainingTime);
        }

        protected abstract void UpdateCurrentValues(double deltaTime, double deltaTrainingTime);
    }
}
