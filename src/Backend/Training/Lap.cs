/*
 * Immutable record of one lap: its name, its start and end offsets on both the moving-time and
 * elapsed-time clocks, and its start and end distances.
 */
namespace Sydenor.Backend.Training {
  public class Lap {
    public string Name { get; }
    public double StartOffsetMovingTime { get; }
    public double StartOffsetElapsedTime { get; }
    public double EndOffsetMovingTime { get; }
    public double EndOffsetElapsedTime { get; }
    public double StartDistance { get; }
    public double EndDistance { get; }

    /// <summary>
    /// Each derived value is end minus start. For example, distances of 2000 and 5400 give a lap
    /// Distance of 3400.
    /// </summary>
    public double MovingTime => EndOffsetMovingTime - StartOffsetMovingTime;
    public double ElapsedTime => EndOffsetElapsedTime - StartOffsetElapsedTime;
    public double Distance => EndDistance - StartDistance;

    public Lap(string name,
      double startOffsetMovingTime, double startOffsetElapsedTime, double endOffsetMovingTime,
      double endOffsetElapsedTime, double startDistance, double endDistance) {
      Name = name;
      StartOffsetMovingTime = startOffsetMovingTime;
      StartOffsetElapsedTime = startOffsetElapsedTime;
      EndOffsetMovingTime = endOffsetMovingTime;
      EndOffsetElapsedTime = endOffsetElapsedTime;
      StartDistance = startDistance;
      EndDistance = endDistance;
    }
  }
  
}
