/*
 * Places a live segment item on the route between a start and an end distance, tells whether a
 * distance lies before, inside or after it, and treats two segments as equal when their segment
 * ids match.
 */
using Sydenor.Backend.LiveSegment.Model;

namespace Sydenor.Backend.Training.LiveSegment {
    public class TrainingLiveSegment {
        public LiveSegmentItem Data { get; set; }
        public double StartDistance { get; set; }
        public double EndDistance { get; set; }
        /// <summary>
        /// Comes from Data, not from EndDistance minus StartDistance.
        /// </summary>
        public double Length => Data.Length;

        public bool Contains(double distance) => GetPosition(distance) == 0;

        /// <summary>
        /// Both bounds are exclusive. With Start 100 and End 200, a distance of 100 gives -1, 150
        /// gives 0 and 200 gives 1.
        /// </summary>
        public int GetPosition(double distance) {
            if (distance <= StartDistance) return -1;
            if (distance >= EndDistance) return 1;

            return 0;
        }

        protected bool Equals(TrainingLiveSegment other)
        {
            // Only the segment id is compared, and two instances without Data compare equal.
            return Equals(this.Data?.SegmentId, other.Data?.SegmentId);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((TrainingLiveSegment)obj);
        }

        public override int GetHashCode()
        {
            // Instances without Data hash to 0, which matches how they compare as equal.
            if (this.Data == null) return 0;
            return (this.Data.SegmentId).GetHashCode();
        }
    }
}
