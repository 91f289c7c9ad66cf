/*
 * Message object that carries the LiveSegmentItem of a segment that is ready; its get-only
 * property is set in the constructor.
 */
using JetBrains.Annotations;
using Sydenor.Backend.LiveSegment.Model;

namespace Sydenor.UI.Training.LiveSegment
{
  public class LiveSegmentReadyMessage
  {
    [NotNull]
    public LiveSegmentItem SegmentData { get; }

    public LiveSegmentReadyMessage([NotNull] LiveSegmentItem data)
    {
      this.SegmentData = data;
    }
  }
}
