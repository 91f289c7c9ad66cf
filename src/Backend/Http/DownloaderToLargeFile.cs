/*
 * Stores a download as numbered part files of at most partSize bytes and joins them into FilePath
 * on completion. The temp length is the sum of the consecutive parts from .part0 on. OpenTemp
 * trims that set of parts to a resume offset, and WriteTempAsync fills the current part before
 * opening the next. partStream and partIndex hold the part being written between the Open, Write
 * and Close calls of the base class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Http
{
    /// <summary>
    /// Downloads a large file (a route video) as parts FilePath + ".part0", ".part1", ... of at
    /// most partSize bytes each, so that a paused or failed download can go on from the bytes on
    /// disk. When complete the parts are joined into FilePath.
    /// </summary>
    public class DownloaderToLargeFile : BaseFileDownloader
    {
        private const string TempExtension = ".part";

        private readonly long partSize;
        private FileStream partStream;
        private int partIndex;

        public DownloaderToLargeFile(string url, string filePath, long partSize) : base(url, filePath)
        {
            if (partSize <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(partSize), partSize, "Part size must be positive.");
            }

            this.partSize = partSize;
        }

        protected override long GetTempLength()
        {
            long length = 0;
            foreach (var part in GetExistingParts())
            {
                length += new FileInfo(part).Length;
            }

            return length;
        }

        protected override void OpenTemp(long offset)
        {
            CloseTemp();
            // Parts wholly inside the kept bytes stay, the part holding the offset is cut there,
            // later parts are deleted.
            var parts = GetExistingParts();
            long kept = 0;
            partIndex = 0;
            for (var i = 0; i < parts.Count; i++)
            {
                var length = new FileInfo(parts[i]).Length;
                // A full part that ends at or before offset is kept. With partSize 100, parts of
                // 100, 100 and 40 bytes and offset 240, parts 0 and 1 are kept and part 2 is
                // reopened at 40 bytes. With offset 200, part 2 is deleted and a new, empty part 2
                // is opened.
                if (kept + length <= offset && length == partSize)
                {
                    kept += length;
                    partIndex = i + 1;
                }
                else if (kept < offset && kept + length >= offset)
                {
                    partIndex = i;
                    OpenPart(i, offset - kept);
                    kept = offset;
                }
                else if (kept == offset)
                {
                    // Everything past the offset is removed, which means every part when resuming
                    // from 0.
                    File.Delete(parts[i]);
                }
                else
                {
                    // A short part before the offset means that bytes needed for the resume are
                    // missing. The check below turns this into an IOException, which ReceiveAsync
                    // returns as FileIOError.
                    break;
                }
            }

            if (kept != offset)
            {
                throw new IOException($"Only {kept} of {offset} bytes to resume from are on disk.");
            }

            // The offset fell exactly on a part boundary, or was 0, so writing starts in a fresh
            // part at partIndex.
            if (partStream == null)
            {
                OpenPart(partIndex, 0);
            }
        }

        protected override async Task WriteTempAsync(byte[] buffer, int count, CancellationToken ct)
        {
            var written = 0;
            while (written < count)
            {
                // A full part is closed by opening the next one. For example, with partSize 100,
                // the current part at 90 bytes and 30 bytes to write, 10 bytes go into this part
                // and 20 into the next.
                if (partStream.Length >= partSize)
                {
                    partIndex++;
                    OpenPart(partIndex, 0);
                }

                var chunk = (int) Math.Min(count - written, partSize - partStream.Length);
                await partStream.WriteAsync(buffer, written, chunk, ct).ConfigureAwait(false);
                written += chunk;
            }
        }

        protected override void CloseTemp()
        {
            partStream?.Dispose();
            partStream = null;
        }

        protected override void CompleteTemp()
        {
            CloseTemp();
            var parts = GetExistingParts();
            // A single part is simply moved. Otherwise the parts are copied in order into FilePath
            // plus .join, which then replaces FilePath, so FilePath never holds a half-joined
            // file.
            if (parts.Count == 1)
            {
                File.Move(parts[0], FilePath, true);
                return;
            }

            var joinPath = FilePath + ".join";
            using (var output = new FileStream(joinPath, FileMode.Create, FileAccess.Write))
            {
                foreach (var part in parts)
                {
                    using (var input = new FileStream(part, FileMode.Open, FileAccess.Read))
                    {
                        input.CopyTo(output);
                    }
                }
            }

            File.Move(joinPath, FilePath, true);
            // Parts are deleted only after the joined file is in place.
            foreach (var part in parts)
            {
                File.Delete(part);
            }
        }

        protected override void DeleteTemp()
        {
            CloseTemp();
            var directory = Path.GetDirectoryName(Path.GetFullPath(FilePath));
            if (!Directory.Exists(directory))
            {
                return;
            }

            // Matches every file named after FilePath plus .part and any suffix, so parts past a
            // gap in the numbering are removed too.
            foreach (var part in Directory.GetFiles(directory, Path.GetFileName(FilePath) + TempExtension + "*"))
            {
                File.Delete(part);
            }
        }

        private string GetPartPath(int index)
        {
            return FilePath + TempExtension + index;
        }

        /// <summary>
        /// Consecutive parts from .part0 on.
        /// </summary>
        private List<string> GetExistingParts()
        {
            // Stops at the first missing index, so .part0 and .part2 without .part1 count as a
            // single part.
            var parts = new List<string>();
            for (var i = 0; File.Exists(GetPartPath(i)); i++)
            {
                parts.Add(GetPartPath(i));
            }

            return parts;
        }

        private void OpenPart(int index, long length)
        {
            CloseTemp();
            partStream = new FileStream(GetPartPath(index), FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read, 81920, true);
            partStream.SetLength(length);
            partStream.Position = length;
        }
    }
}
