using System;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Common.AltitudeChart
{
    /// <summary>
    /// What an altitude chart view reads from its controller: the unit system of its labels,
    /// whether the chart belongs to a spectator (pins are clickable and the main pin takes the
    /// followed rider's colour) and what a click on a rider pin does (rider id).
    /// </summary>
    public interface IAltitudeChartController
    {
        UnitSystem UnitSystem { get; }

        bool SpectatorMode { get; }

        Action<int> RiderPinClickedAction { get; }
    }
}
