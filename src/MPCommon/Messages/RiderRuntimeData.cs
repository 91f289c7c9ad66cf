using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    /// <summary>
    /// A rider's live ride values. Id is the rider's user id. Time is the race time in
    /// milliseconds (0 outside races). Cadence may be NaN when the rider has no cadence sensor.
    /// </summary>
    public class RiderRuntimeData
    {
        public int Id { get; set; }
        public RiderStatus Status { get; set; }
        public float Power { get; set; }
        public float Cadence { get; set; }
        public float Distance { get; set; }
        public float Speed { get; set; }
        public uint Time { get; set; }

        /// <summary>
        /// The whole record, as a client sends its own data: int id, byte status, float power,
        /// cadence, distance, speed, uint time (25 bytes).
        /// </summary>
        public void Serialize(NetDataWriter writer)
        {
            writer.Put(Id);
            writer.Put((byte)Status);
            writer.Put(Power);
            writer.Put(Cadence);
            writer.Put(Distance);
            writer.Put(Speed);
            writer.Put(Time);
        }
    }
}
