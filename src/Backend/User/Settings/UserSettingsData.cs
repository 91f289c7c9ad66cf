/*
 * Serializable record of per-user preferences. Field initializers give the defaults for new users,
 * and static tables list the choices each setting allows. Each default also appears in its table,
 * so a default always matches one selectable entry. Cycling and running keep separate route IDs
 * and overtaking distances, which the extension methods select by profile.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Storage;
using Sydenor.UI.Training.Drafting;

namespace Sydenor.Backend.User.Settings
{
    [Serializable]
    public class UserSettingsData : BaseData
    {
        public string AppVersion;
        public string RememberMe;
        public int SelectedRouteId;
        public int SelectedRouteIdRunning;
        public float GraphicScale;
        public bool VideoSmoothing;
        public MapType MapType;
        public float MapCameraDistance;
        public float MapCameraAngle;
        public bool MapTerrain;
        public bool RouteAutoPause = true;
        public bool AutoLoopTraining;
        public bool SaveWarmupAndCooldownActivity;
        public float RealityLevel = DefaultRealityLevel;
        public PowerUnit PowerUnit;
        public bool FollowLeader;
        public bool AntEverUsed;
        public bool ShowRouteHash;
        /// <summary>
        /// Created in the constructor, so the profile indexer always has a container to read on a
        /// new instance.
        /// </summary>
        public LastSelectedRouteFilters LastSelectedRouteFilter;
        public bool SegmentationDone;
        public bool DashboardTutorialCompleted;
        public bool ShowAltitudeDetail = true;
        public bool ShowNearbyRiders = true;
        public bool ShowSplitInfo = true;
        public bool AllowPanorama = true;
        public RiderCameraDistance RiderCameraDistance = RiderCameraDistance.Middle;
        public VideoPlayerPreference VideoPlayerPreference;
        public RiderLabelsVisibility RiderLabelsVisibility;

        public float UIScale = DefaultUiScale;

        public SportProfile SelectedSportProfile = SportProfile.Cycling;
        public double OvertakingDistance = DefaultOvertakingDistanceCycling;
        public double OvertakingDistanceRunning = DefaultOvertakingDistanceRunning;
        public bool PersonalBestVirtualRider;
        public DraftingDisplayUnit DraftingDisplayUnit = DraftingDisplayUnit.Watt;
        public int GhostRiderCount = DefaultGhostRiderCount;
        public Dictionary<int, double> RouteLastPositions = new Dictionary<int, double>();
        public bool LiveSegmentsEnabled = true;
        public bool RideNextEnabled = true;
        public bool AutoCameraModeSwitch = true;

        public UserSettingsData()
        {
            LastSelectedRouteFilter = new LastSelectedRouteFilters();
        }

        public const  float   DefaultUiScale                    = 1f;
        /// <summary>
        /// The default, 1, is the first entry; the rest rise in steps of 0.1 up to 1.5.
        /// </summary>
        public static readonly float[] UiScaleValues            = { DefaultUiScale, 1.1f, 1.2f, 1.3f, 1.4f, 1.5f };
        public const  float   DefaultRealityLevel               = 1f;
        /// <summary>
        /// The default, 1, is the fifth of eight levels, between 0.9 and 1.1.
        /// </summary>
        public static readonly float[] RealityLevels            = { 0.3f, 0.5f, 0.7f, 0.9f, DefaultRealityLevel, 1.1f, 1.25f, 1.5f };
        public const  double  DefaultOvertakingDistanceCycling = 5.0;
        public const  double  DefaultOvertakingDistanceRunning = 3.0;
        /// <summary>
        /// Cycling choices step by 1 around the default of 5. Running choices step by 0.5 from 1 to
        /// 5, with the default of 3 in the middle.
        /// </summary>
        internal static readonly double[] OvertakingDistancesCycling = { 2.0, 3.0, 4.0, DefaultOvertakingDistanceCycling, 6.0, 7.0 };
        internal static readonly double[] OvertakingDistancesRunning = { 1.0, 1.5, 2.0, 2.5, DefaultOvertakingDistanceRunning, 3.5, 4.0, 4.5, 5.0 };

        public static readonly int[] SimulatorPowerValues = { 0, 50, 150, 200, 300, 500, 800, 1000 };

        /// <summary>
        /// Watt is listed first, matching the field default.
        /// </summary>
        public static readonly DraftingDisplayUnit[] DraftingDisplayUnitsVales = { DraftingDisplayUnit.Watt, DraftingDisplayUnit.Percent };

        /// <summary>
        /// The default of 3 is one of the 0 to 10 choices listed next.
        /// </summary>
        private const      int   DefaultGhostRiderCount = 3;
        public static readonly int[] GhostRiderCountValues  = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
    }
}
