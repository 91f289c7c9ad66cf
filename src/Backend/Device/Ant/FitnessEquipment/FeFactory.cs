/*
 * Builds outgoing fitness-equipment control messages. Each method writes the matching page number
 * into an 8-byte buffer, then the parameter object's ByteData, and returns what GetBytes yields.
 * The four methods differ only in the page number and the parameter type.
 */
using Sydenor.Backend.Utils.IO;

namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    public static class FeFactory
    {
        public static byte[] SetPowerPacket(PowerParams p)
        {
            var writer = new MemoryStreamWriter(new byte[8]);
            // The page number goes first because incoming pages are identified by byte 0 as well,
            // as ParsePageType does in this program.
            writer.Write((byte) FePage.TargetPowerControlPage0X31);
            writer.Write(p.ByteData);

            return writer.GetBytes();
        }
        
        public static byte[] SetUserConfigurationPacket(UserConfigurationParams p)
        {
            var writer = new MemoryStreamWriter(new byte[8]);
            writer.Write((byte) FePage.FeUserConfiguration0X37);
            writer.Write(p.ByteData);

            return writer.GetBytes();
        }

        public static byte[] SetWindPacket(WindParams p)
        {
            var writer = new MemoryStreamWriter(new byte[8]);
            writer.Write((byte) FePage.WindResistanceControlPage0X32);
            writer.Write(p.ByteData);

            return writer.GetBytes();
        }
        
        public static byte[] SetSlopePacket(TrackParams p)
        {
            var writer = new MemoryStreamWriter(new byte[8]);
            writer.Write((byte) FePage.TrackResistanceControlPage0X33);
            writer.Write(p.ByteData);

            return writer.GetBytes();
        }
    }
}
