// Stand-in for BestHTTP's SignalR Core IEncoder: turns hub arguments into JSON text and back.
using System;
using BestHTTP.PlatformSupport.Memory;

namespace BestHTTP.SignalRCore
{
    public interface IEncoder
    {
        /// <summary>
        /// The encoded value ends with the record separator 0x1E.
        /// </summary>
        BufferSegment Encode<T>(T value);

        T DecodeAs<T>(BufferSegment buffer);

        object ConvertTo(Type toType, object obj);
    }
}
