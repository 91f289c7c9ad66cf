using System.Linq;

namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    /// <summary>
    /// Two parameters sent together, e.g. slope and wind; either may be null while not sent yet.
    /// </summary>
    public class ComposedParams<TParam1, TParam2> : BaseParams
        where TParam1 : BaseParams
        where TParam2 : BaseParams
    {
        public ComposedParams(TParam1 param1, TParam2 param2)
        {
            Param1 = param1;
            Param2 = param2;
        }

        public TParam1 Param1 { get; }
        public TParam2 Param2 { get; }

        protected override byte[] GenerateBytes()
        {
            return (Param1?.ByteData ?? new byte[0]).Concat(Param2?.ByteData ?? new byte[0]).ToArray();
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((Param1?.GetHashCode() ?? 0) * 397) ^ (Param2?.GetHashCode() ?? 0);
            }
        }
    }
}
