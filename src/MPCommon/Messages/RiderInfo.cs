/*
 * Writes and reads a rider's profile as a fixed sequence of fields with LiteNetLib's NetDataWriter
 * and NetDataReader. Nothing in the stream marks which field is which, so Serialize and
 * Deserialize must list the same fields in the same order and with the same types. Null strings
 * are written as empty strings, so a reader gets empty strings back, never null.
 */
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    /// <summary>
    /// Who a rider is, as the other riders of the route or event see it. Sent once when the rider
    /// connects; the field order below is the wire order.
    /// </summary>
    public class RiderInfo : INetSerializable
    {
        public int Id { get; set; }
        public string Username { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public bool IsRace { get; set; }
        public RiderGender Gender { get; set; }
        public MPColor Color { get; set; }
        public MPColor ColorSkin { get; set; }
        public ushort JerseyId { get; set; }
        public ushort BikeId { get; set; }
        public float Weight { get; set; }
        public float Ftp { get; set; }
        public string AvatarUrl { get; set; }
        public string CountryCode { get; set; }
        public string Team { get; set; }
        /// <summary>
        /// 0xFF when the rider is not on a career session.
        /// </summary>
        public byte CareerLevelIndex { get; set; }

        public void Serialize(NetDataWriter writer)
        {
            writer.Put(Id);
            writer.Put(Username ?? string.Empty);
            writer.Put(Firstname ?? string.Empty);
            writer.Put(Lastname ?? string.Empty);
            writer.Put(IsRace);
            // Gender travels as one byte and is cast back without a check when read, so any byte
            // other than 0 or 1 gives an unnamed RiderGender.
            writer.Put((byte)Gender);
            // Each colour adds three bytes through MPColor, in R, G, B order.
            Color.Serialize(writer);
            ColorSkin.Serialize(writer);
            // JerseyId and BikeId take two bytes each and are read back with GetUShort.
            writer.Put(JerseyId);
            writer.Put(BikeId);
            writer.Put(Weight);
            writer.Put(Ftp);
            writer.Put(AvatarUrl ?? string.Empty);
            writer.Put(CountryCode ?? string.Empty);
            writer.Put(Team ?? string.Empty);
            // This is the last field; a reader that expects more or fewer fields misreads the
            // message from that point on.
            writer.Put(CareerLevelIndex);
        }

        public void Deserialize(NetDataReader reader)
        {
            Id = reader.GetInt();
            Username = reader.GetString();
            Firstname = reader.GetString();
            Lastname = reader.GetString();
            IsRace = reader.GetBool();
            Gender = (RiderGender)reader.GetByte();
            Color = MPColor.Deserialize(reader);
            ColorSkin = MPColor.Deserialize(reader);
            JerseyId = reader.GetUShort();
            BikeId = reader.GetUShort();
            Weight = reader.GetFloat();
            Ftp = reader.GetFloat();
            AvatarUrl = reader.GetString();
            CountryCode = reader.GetString();
            Team = reader.GetString();
            CareerLevelIndex = reader.GetByte();
        }
    }
}
