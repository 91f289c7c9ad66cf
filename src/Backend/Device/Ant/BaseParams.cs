using System;
using System.Linq;

namespace Sydenor.Backend.Device.Ant
{
    /// <summary>
    /// Parameters of a control page: ByteData is the page body after the page number. Two
    /// parameters are equal when they are of one type and encode to the same bytes.
    /// </summary>
    public abstract class BaseParams
    {
        private byte[] byteData;

        protected BaseParams()
        {
        }

        /// <summary>
        /// Checks that data holds at least length bytes to be read from.
        /// </summary>
        protected BaseParams(byte[] data, int length)
        {
            if (data == null || data.Length < length)
            {
                throw new ArgumentException($"{GetType().Name} needs {length} bytes, got {data?.Length ?? 0}", nameof(data));
            }
        }

        public byte[] ByteData => byteData ?? (byteData = GenerateBytes());

        protected abstract byte[] GenerateBytes();

        public override bool Equals(object obj)
        {
            return obj is BaseParams other && other.GetType() == GetType() && other.ByteData.SequenceEqual(ByteData);
        }

        public override int GetHashCode()
        {
            return ByteData.Aggregate(17, (hash, b) => hash * 31 + b);
        }

        public override string ToString() => $"{GetType().Name} [{BitConverter.ToString(ByteData)}]";
    }
}
