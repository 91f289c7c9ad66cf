/*
 * Result for one route: its connection type and validated segments; Segments starts empty so that
 * mock code can Add to it directly.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.LiveSegment.Model
{
    public class RouteLiveSegments
    {
        public int RouteId { get; set; }

        public LiveSegmentConnectionType ConnectionType { get; set; }
        
        public List<LiveSegmentItem> Segments { get; set; }= new List<LiveSegmentItem>();
    }
}
