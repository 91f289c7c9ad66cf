/*
 * A virtual rider that replays recorded activity like its base class but always wears jersey 1,
 * replacing the partner's jersey.
 */
using Sydenor.Backend.Route;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.Training.Sample;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.Backend.Training.Riders
{
    public class VirtualGroupRider : VirtualRider
    {
        public VirtualGroupRider(VirtualRiderSettings settings) : base(settings)
        {
            JerseyId = 1;
        }
    }
}
