/*
 * Builds random strings from a fixed 64-character set using a cryptographic random generator and
 * rejection sampling.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Sydenor.Backend.Utils
{
    public static class TextUtils
    {
        /// <summary>
        /// This set holds 64 characters, which is the bound that the rejection test below compares
        /// random bytes against.
        /// </summary>
        private const string Charset = "0123456789ABCDEFGHIJKLMNOPQRSTUVXYZabcdefghijklmnopqrstuvwxyz-._";

        public static string GenerateRandomString(int length)
        {
            if (length <= 0)
            {
                // Zero or negative lengths throw, so the result is never empty.
                throw new Exception("Expected nonce to have positive length");
            }

            var cryptographer = new RNGCryptoServiceProvider();
            var result = string.Empty;
            var remainingLength = length;

            var randomObjectArr = new byte[1];
            // Each pass draws 16 random bytes. Only bytes below 64 are kept and used as indexes,
            // so about one byte in four survives, and each character is equally likely. For
            // example, a length of 10 usually needs about three passes.
            while (0 < remainingLength)
            {
                var randomSet = new List<int>(16);
                for (var i = 0; i < 16; i++)
                {
                    cryptographer.GetBytes(randomObjectArr);
                    randomSet.Add((int) randomObjectArr[0]);
                }

                for (var i = 0; i < randomSet.Count; i++)
                {
                    // Once the string is full, the rest of the current batch is discarded.
                    if (remainingLength == 0)
                    {
                        break;
                    }

                    var randomIndex = randomSet[i];
                    if (randomIndex < Charset.Length)
                    {
                        result += Charset[randomIndex];
                        remainingLength--;
                    }
                }
            }

            return result;
        }
    }
}
