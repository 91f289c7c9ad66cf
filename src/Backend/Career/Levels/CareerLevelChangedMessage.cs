namespace Sydenor.Backend.Career.Levels
{
    /// <summary>
    /// Published when a training session reaches a new level.
    /// </summary>
    public class CareerLevelChangedMessage
    {
        public CareerLevelChangedMessage(int userId, CareerLevelChange levelChangeInfo)
        {
            UserId = userId;
            LevelChangeInfo = levelChangeInfo;
        }

        public int UserId { get; }

        public CareerLevelChange LevelChangeInfo { get; }
    }
}
