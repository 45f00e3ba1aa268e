/*
 * Produces random salts and PBKDF2-derived hashes of strings, returned as Base64. To check a hash,
 * call CreateHash again with the same input, salt, size and iteration count and compare the two
 * strings.
 */
using System;
using System.Security.Cryptography;

namespace Valrarix.Aktenfinder.Tools
{
    public static class HashingService
    {
        public static byte[] CreateSalt(int saltSize)
        {
            if (saltSize <= 0)
            {
                throw new ArgumentOutOfRangeException("saltSize");
            }
            
            var cryptoProvider = new RNGCryptoServiceProvider();
            
            var salt = new byte[saltSize];

            // Fills the whole array with cryptographically strong random bytes.
            cryptoProvider.GetBytes(salt);

            return salt;
        }

        public static string CreateHash(string input, byte[] salt, int hashSize, int iterations)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            if (salt == null)
            {
                throw new ArgumentNullException("salt");
            }

            if (hashSize <= 0)
            {
                throw new ArgumentOutOfRangeException("hashSize");
            }

            if (iterations <= 0)
            {
                throw new ArgumentOutOfRangeException("iterations");
            }

            // This Rfc2898DeriveBytes constructor uses HMAC-SHA1. A different salt or iteration
            // count gives a different hash for the same input.
            var pbkdf2 = new Rfc2898DeriveBytes(input, salt, iterations);
            var hash = pbkdf2.GetBytes(hashSize);

            // hashSize is in bytes, so 32 bytes gives a 44-character Base64 string.
            return Convert.ToBase64String(hash);
        }
    }
}
