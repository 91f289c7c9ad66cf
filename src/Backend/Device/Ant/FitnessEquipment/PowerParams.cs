/*
 * Holds a target power and encodes it as a 7-byte payload: five 0xFF bytes, then the power in
 * quarter-watt steps.
 */
using Sydenor.Backend.Utils.IO;
using PeldaRia.Maths;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    public class PowerParams : BaseParams
    {
        private const int PowerMin = 0; // W
        private const int PowerMax = 4000; // W
        private const double PowerResolution = 0.25; // W

        public short Power { get; }

        public PowerParams(int power)
        {
            // Out-of-range requests are clamped, so −50 becomes 0 and 5000 becomes 4000.
            Power = (short)power.Clamp(PowerMin, PowerMax);
        }

        public PowerParams(byte[] data) : base(data, 7)
        {
            // Reads bytes 5–6 as a signed count of quarter watts: 1000 gives 250 W, truncated to a
            // whole number.
            Power = (short)(data.ToInt16(5) * PowerResolution);
        }

        public override int GetHashCode()
        {
            return Power.GetHashCode();
        }

        protected override byte[] GenerateBytes()
        {
            var writer = new MemoryStreamWriter();
            writer.Write((byte)0xFF);
            writer.Write((byte)0xFF);
            writer.Write((byte)0xFF);
            writer.Write((byte)0xFF);
            writer.Write((byte)0xFF);
            // 250 W is written as 1000.
            writer.Write((short)(Power / PowerResolution));
            return writer.GetBytes();
        }
    }
}
