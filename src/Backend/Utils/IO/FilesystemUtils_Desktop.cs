using System.IO;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Utils.IO
{
   internal static partial class FilesystemUtils
   {
      /// <summary>
      /// The desktop player's free space: that of the drive holding the data folder.
      /// </summary>
      static long _getAvailableDiskSpace()
      {
         var root = Path.GetPathRoot(Path.GetFullPath(AppConfig.DataDir));
         return string.IsNullOrEmpty(root) ? -1L : new DriveInfo(root).AvailableFreeSpace;
      }
   }
}
