/*
 * Holds one rider's result on a live segment: the segment's geometry, the ridden time, the
 * personal-record time and the best time. The Overcome properties compare Time against those
 * references. Equality and hashing use only SegmentId, so two results for one segment count as
 * equal whatever their times. Ordering uses Time alone.
 */
using System;
using JetBrains.Annotations;
using Sydenor.Backend.User;

namespace Sydenor.UI.Training.LiveSegment
{
  public class LiveSegmentResult : IEquatable<LiveSegmentResult>, IComparable<LiveSegmentResult>
  {
    public long SegmentId { get; set; }
    public string Name { get; set; }
    public double LengthMeters { get; set; }
    public int AscentMeters { get; set; }
    public double AverageGrade { get; set; }

    public double Time { get; set; }

    public double TimePr { get; set; }
    public double TimeBest { get; set; }

    public UserGender RiderGender { get; set; }

    /// <summary>
    /// Returns whether you rode the segment quicker than your
    /// own PR.
    /// </summary>
    public bool OvercomePr => this.Time - this.TimePr < 0;


    /// <summary>
    /// Returns whether you rode the segment quicker than the
    /// best time.
    /// </summary>
    public bool OvercomeBest => this.Time - this.TimeBest < 0;

    #region Comparison

    #region IEquatable

    /// <summary>
    /// Only SegmentId decides equality, which matches GetHashCode.
    /// </summary>
    public bool Equals(LiveSegmentResult other)
    {
      if (other == null)
      {
        return false;
      }

      if (ReferenceEquals(this, other))
      {
        return true;
      }

      return this.SegmentId == other.SegmentId;
    }

    public override bool Equals(object obj)
    {
      if (obj == null)
      {
        return false;
      }

      if (ReferenceEquals(this, obj))
      {
        return true;
      }

      return obj.GetType() == this.GetType() && this.Equals((LiveSegmentResult)obj);
    }

    public override int GetHashCode()
    {
      return this.SegmentId.GetHashCode();
    }

    #endregion

    #region Comparable

    /// <summary>
    /// Orders by Time with NaN last, and a null other counts as NaN. A NaN this against a null or
    /// NaN other gives 0, a NaN this against 5 gives 1, 5 against null gives −1, and 5 against 7
    /// gives −1.
    /// </summary>
    public int CompareTo(LiveSegmentResult other)
    {
      if (double.IsNaN(this.Time))
      {
        if (other == null || double.IsNaN(other.Time))
        {
          return 0;
        }
      }

      if (double.IsNaN(this.Time))
      {
        return 1;
      }

      if (other == null || double.IsNaN(other.Time))
      {
        return -1;
      }

      return this.Time.CompareTo(other.Time);
    }

    #endregion

    #endregion
  }
}
