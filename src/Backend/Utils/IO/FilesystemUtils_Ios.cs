/*
 * Declares the native disk-space query from the "FileSystem" library that GetFreeSpace calls.
 */
using System;
using System.Runtime.InteropServices;

namespace Sydenor.Backend.Utils.IO
{
   internal static partial class FilesystemUtils
   {
      [DllImport("FileSystem", EntryPoint = "_getAvailableDiskSpace")]
      static extern Int64 _getAvailableDiskSpace();
   }
}
