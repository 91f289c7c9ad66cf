using System.Runtime.Serialization;

namespace Sydenor.Backend.Career.Levels
{
    /// <summary>
    /// What main levels and their sublevels share: an id (main level ids contain "mainlevel") and
    /// a badge.
    /// </summary>
    public abstract class CareerLevelBase
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "badge")]
        public CareerBadgeData BadgeData { get; set; }
    }
}
