/*
 * BinaryWriter over an in-memory stream; GetBytes returns the written bytes as a new array, and
 * the byte[] constructor gives a fixed-size stream that cannot grow.
 */
using System.IO;

namespace Sydenor.Backend.Utils.IO
{
   public class MemoryStreamWriter : BinaryWriter
   {
      public MemoryStreamWriter()
         :base(new MemoryStream())
      {
      }

      public MemoryStreamWriter(int initialSize)
         : base(new MemoryStream(initialSize))
      {
      }
      
      public MemoryStreamWriter(byte[] fixedBuffer)
         : base(new MemoryStream(fixedBuffer))
      {
      }

      public byte[] GetBytes()
      {
         return ((MemoryStream) OutStream).ToArray();
      }
   }
}
