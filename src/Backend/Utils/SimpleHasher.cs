/*
 * Hashes strings, byte arrays and streams with MD5. Except for Md5Simple, every hash is salted.
 * CreateAlgorithm starts a fresh MD5 instance, feeds it the lazily built salt, and hands it back
 * for the caller to feed data and finish. CheckHash re-hashes its input and compares the result
 * with a stored value. A separate SHA-256 helper produces hex nonces for sign-in.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using PeldaRia.Utils;

namespace Sydenor.Backend.Utils
{
    public static class SimpleHasher
    {
        /// <summary>
        /// Two hex characters for each byte of a 16-byte MD5 digest gives 32.
        /// </summary>
        public const int HashStringLength = 32;
        /// <summary>
        /// Lazy builds the salt only once, on first use, and every later hash reuses the same
        /// bytes.
        /// </summary>
        private static readonly Lazy<byte[]> salt = new Lazy<byte[]>(GenGibberish);

        /// <summary>
        /// Use Md5 (even though it is outdated) because of invalid Unity UTC time of non-Mobile apps platforms.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="encoding"></param>
        /// <returns></returns>
        public static string Md5Simple(string input, Encoding encoding)
        {
            // Unlike the other hash methods, this one adds no salt, so its output matches a plain
            // MD5 of the encoded input.
            using (var md5 = MD5.Create())
            {
                var bytes = encoding.GetBytes(input);
                var hashBytes = md5.ComputeHash(bytes);

                // Any dashes from ToHexString are removed and the result is lowercased, so the
                // output is plain lowercase hex.
                return hashBytes.ToHexString().Replace("-", string.Empty).ToLower();
            }
        }

        public static byte[] Hash(byte[] input)
        {
            // Null and empty input are returned as they are, the same reference, without hashing.
            if (input == null || input.Length == 0)
            {
                return input;
            }

            var algorithm = CreateAlgorithm();
            algorithm.TransformBlock(input, 0, input.Length, null, 0);
            // Finishing with an empty final block completes the digest, which is required before
            // algorithm.Hash can be read; the result is the raw 16 salted bytes.
            algorithm.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
            return algorithm.Hash;
        }

        public static string Hash(Stream stream)
        {
            if (stream == null)
            {
                return null;
            }

            // Hashes the stream from its current position onward, with the salt hashed before the
            // content.
            return CreateAlgorithm().ComputeHash(stream).BytesToString();
        }

        public static string Hash(string input, Encoding encoding)
        {
            // Null or empty strings yield null instead of a hash, so they can never be told apart
            // from each other.
            return string.IsNullOrEmpty(input) ? null : Hash(new StringReaderStream(input, encoding));
        }

        public static string Hash(string input)
        {
            // Encoding.Unicode is UTF-16, so this gives a different hash from HashUtf8 for the
            // same text.
            return Hash(input, Encoding.Unicode);
        }

        public static string HashUtf8(string input)
        {
            return Hash(input, Encoding.UTF8);
        }
        
        public static bool CheckHash(string input, string hash, Encoding encoding)
        {
            var inputHash = Hash(input, encoding);
            // When the input is null or empty, it matches only a null hash. Otherwise the
            // comparison ignores case, so uppercase and lowercase hex both pass.
            return inputHash == null ? hash == null : inputHash.Equals(hash, StringComparison.OrdinalIgnoreCase);
        }

        public static bool CheckHash(string input, string hash)
        {
            return CheckHash(input, hash, Encoding.Unicode);
        }
        
        public static bool CheckHashUtf8(string input, string hash)
        {
            return CheckHash(input, hash, Encoding.UTF8);
        }

        private static HashAlgorithm CreateAlgorithm()
        {
            // Each call creates a new MD5 instance, so calls never share hashing state.
            var algorithm = MD5.Create();
            algorithm.Initialize();
            var saltBytes = salt.Value;
            // The salt is fed as a partial block first, so whatever the caller transforms next is
            // hashed after it.
            algorithm.TransformBlock(saltBytes, 0, saltBytes.Length, null, 0);
            return algorithm;
        }

        private static byte[] GenGibberish()
        {
            var stringSalt = new byte[8] {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};
            // The salt is 8 bytes derived with Rfc2898DeriveBytes (PBKDF2) using 100 iterations.
            using var deriveBytes = new Rfc2898DeriveBytes("SALT_PASSWORD_PLACEHOLDER", stringSalt, 100);
            return deriveBytes.GetBytes(8);
        }

        /// <summary>
        /// SHA256 implementation for Google Sign-In for iOS.
        /// For more information see:
        /// https://developers.google.com/identity/protocols/OpenIDConnect#createxsrftoken
        /// </summary>
        public static string GenerateSHA256NonceFromRawNonce(string rawNonce)
        {
            // Returns the SHA-256 digest of the UTF-8 bytes as 64 lowercase hex characters, two
            // per byte. No salt is used.
            using var sha = new SHA256Managed();
            var bytes = Encoding.UTF8.GetBytes(rawNonce);
            var hash = sha.ComputeHash(bytes);
            var sb = string.Empty;
            for (var i = 0; i < hash.Length; i++)
            {
                sb += hash[i].ToString("x2");
            }

            return sb;
        }
    }
}
