using System.Runtime.Serialization;

namespace Sydenor.Backend.Career.Levels
{
    /// <summary>
    /// One career level (a sublevel of a main level), reached at SydenorPoints overall points.
    /// </summary>
    public class CareerLevelData : CareerLevelBase
    {
        [DataMember(Name = "sydenorPoints")]
        public int SydenorPoints { get; set; }
    }
}
