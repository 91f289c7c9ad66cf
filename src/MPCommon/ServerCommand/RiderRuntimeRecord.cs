using LiteNetLib.Utils;

namespace MPCommon.ServerCommand
{
    /// <summary>
    /// One rider's values in a RidersRuntimeData message: ushort net id, float power, cadence,
    /// distance, speed (18 bytes).
    /// </summary>
    public class RiderRuntimeRecord
    {
        public ushort NetId { get; set; }
        public float Power { get; set; }
        public float Cadence { get; set; }
        public float Distance { get; set; }
        public float Speed { get; set; }

        public static RiderRuntimeRecord Read(NetDataReader reader)
        {
            return new RiderRuntimeRecord
            {
                NetId = reader.GetUShort(),
                Power = reader.GetFloat(),
                Cadence = reader.GetFloat(),
                Distance = reader.GetFloat(),
                Speed = reader.GetFloat()
            };
        }
    }
}
