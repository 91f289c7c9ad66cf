/*
 * Stores a download in one temp file next to the target and moves it over the target on
 * completion. The stream opened by OpenTemp is the only state kept between the Open, Write and
 * Close calls of the base class, and DeleteTemp closes it before removing the file.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Http
{
    /// <summary>
    /// Downloads into FilePath + ".part" and moves it over FilePath when complete, so FilePath
    /// always holds a whole file.
    /// </summary>
    public class DownloaderToFile : BaseFileDownloader
    {
        private const string TempExtension = ".part";

        private FileStream tempStream;

        public DownloaderToFile(string url, string filePath) : base(url, filePath)
        {
        }

        private string TempPath => FilePath + TempExtension;

        protected override long GetTempLength()
        {
            var info = new FileInfo(TempPath);
            return info.Exists ? info.Length : 0;
        }

        protected override void OpenTemp(long offset)
        {
            CloseTemp();
            // OpenOrCreate keeps the existing bytes for a resume and the SetLength below cuts them
            // to offset; FileShare.Read lets others read the partial file in the meantime.
            tempStream = new FileStream(TempPath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read, 81920, true);
            tempStream.SetLength(offset);
            tempStream.Position = offset;
        }

        protected override Task WriteTempAsync(byte[] buffer, int count, CancellationToken ct)
        {
            return tempStream.WriteAsync(buffer, 0, count, ct);
        }

        protected override void CloseTemp()
        {
            tempStream?.Dispose();
            tempStream = null;
        }

        protected override void CompleteTemp()
        {
            // Overwrites an existing FilePath in a single move.
            File.Move(TempPath, FilePath, true);
        }

        protected override void DeleteTemp()
        {
            CloseTemp();
            if (File.Exists(TempPath))
            {
                File.Delete(TempPath);
            }
        }
    }
}
