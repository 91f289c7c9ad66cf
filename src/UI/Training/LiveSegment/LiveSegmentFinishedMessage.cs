/*
 * Message object that carries the LiveSegmentResult of a finished live segment, which is set once
 * in the constructor.
 */
using JetBrains.Annotations;

namespace Sydenor.UI.Training.LiveSegment
{
  public class LiveSegmentFinishedMessage
  {
    public LiveSegmentResult FinishedSegmentData { get; private set; }

    public LiveSegmentFinishedMessage([NotNull] LiveSegmentResult data)
    {
      this.FinishedSegmentData = data;
    }
  }
}
