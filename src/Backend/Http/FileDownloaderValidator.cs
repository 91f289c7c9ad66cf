/*
 * Holds a list of predicates over a downloader and reports whether all of them accept it. Adding
 * and checking can happen on different threads: both take the list's lock, and Validate works on a
 * copy so that it calls the predicates outside the lock.
 */
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Http
{
    /// <summary>
    /// Checks that a downloader runs on the received data before the file is put in place; all
    /// must pass.
    /// </summary>
    public class FileDownloaderValidator
    {
        private readonly List<Func<IFileDownloader, bool>> validationFuncs = new List<Func<IFileDownloader, bool>>();

        public void AddValidationFunc(Func<IFileDownloader, bool> validationFunc)
        {
            if (validationFunc == null)
            {
                throw new ArgumentNullException(nameof(validationFunc));
            }

            lock (validationFuncs)
            {
                validationFuncs.Add(validationFunc);
            }
        }

        public bool Validate(IFileDownloader downloader)
        {
            Func<IFileDownloader, bool>[] funcs;
            lock (validationFuncs)
            {
                funcs = validationFuncs.ToArray();
            }

            // Stops at the first false; with no predicates, every download passes.
            foreach (var func in funcs)
            {
                if (!func(downloader))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
