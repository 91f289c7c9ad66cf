/*
 * Immutable record of one pause: where it began on the moving-time and elapsed-time clocks, and
 * how long it lasted.
 */
namespace Sydenor.Backend.Training {
  public class Pause
  {
    public double StartOffsetMovingTime { get; }
    public double StartOffsetElapsedTime { get; }
    public double Duration { get; }

    public Pause(double startOffsetMovingTime, double startOffsetElapsedTime, double duration)
    {
      StartOffsetMovingTime = startOffsetMovingTime;
      StartOffsetElapsedTime = startOffsetElapsedTime;
      Duration = duration;
    }
  }
}
