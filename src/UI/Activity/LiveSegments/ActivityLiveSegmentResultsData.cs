/*
 * Bundles a read-only list of live segment results with a connection type value, so both can be
 * handed on together as one object.
 */
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.UI.Factories;
using Sydenor.UI.Training.LiveSegment;
using PeldaRia.UI;
using System.Collections.Generic;
using UnityEngine;

namespace Sydenor.UI.Activity.LiveSegments
{
    public class ActivityLiveSegmentResultsData
    {
        public IReadOnlyList<LiveSegmentResult> LiveSegments { get; set; }
        public LiveSegmentConnectionType ConnectionType { get; set; }
    }
}
