using System.Collections.Generic;
using PeldaRia.Trajectories;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using UnityEngine;

namespace Sydenor.Backend.Training.Riders
{
    /// <summary>
    /// Makes the ghost riders that keep the user company, numbered from 0. A rider's look depends
    /// on its number only, so the rider with a given number is the same every time; FTP and
    /// weight are the user's, varied by up to ±10 %.
    /// </summary>
    public static class GhostRidersFactory
    {
        private static readonly Color[] JerseyColors =
        {
            new Color(0.86f, 0.16f, 0.16f), new Color(0.13f, 0.39f, 0.85f), new Color(0.98f, 0.81f, 0.02f),
            new Color(0.15f, 0.65f, 0.30f), new Color(0.55f, 0.25f, 0.70f), new Color(0.95f, 0.50f, 0.10f)
        };

        private static readonly Color[] SkinColors =
        {
            new Color(0.88f, 0.67f, 0.41f), new Color(0.96f, 0.80f, 0.69f), new Color(0.55f, 0.37f, 0.24f),
            new Color(0.76f, 0.57f, 0.42f)
        };

        /// <summary>
        /// Riders with the numbers from fromIndex up to, not including, toIndex.
        /// </summary>
        public static List<GhostRider> CreateRiders(double ftp, double weight, Trajectory route, int fromIndex, int toIndex)
        {
            var riders = new List<GhostRider>();
            for (var index = fromIndex; index < toIndex; index++)
            {
                riders.Add(CreateRider(ftp, weight, route, index));
            }

            return riders;
        }

        private static GhostRider CreateRider(double ftp, double weight, Trajectory route, int index)
        {
            var random = new System.Random(index);
            return new GhostRider(new GhostRiderSettings
            {
                Sport = SportProfile.Cycling,
                BikeType = BikeType.Road,
                Weight = weight * (0.9 + 0.2 * random.NextDouble()),
                Route = route,
                UserName = $"Ghost {index + 1}",
                Gender = index % 3 == 2 ? UserGender.Female : UserGender.Male,
                SkinColor = SkinColors[random.Next(SkinColors.Length)],
                UserColor = JerseyColors[index % JerseyColors.Length],
                JerseyId = index % JerseyColors.Length + 1,
                Ftp = ftp * (0.9 + 0.2 * random.NextDouble()),
                AvatarUrl = null,
                DefaultCadence = random.Next(80, 96)
            });
        }
    }
}
