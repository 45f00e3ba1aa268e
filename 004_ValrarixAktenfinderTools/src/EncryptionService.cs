/*
 * Provides two separate ways to make strings unreadable. CreateAesKeyAndIv writes a random AES key
 * and IV as raw bytes into a folder, once. Encrypt and Decrypt take such a key and IV and convert
 * between plain text and Base64 AES ciphertext, so a value only round-trips with the same pair.
 * EncryptDelphi and DecryptDelphi use no key: they invert every byte of the Windows-1252 form of
 * the text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Valrarix.Aktenfinder.Tools
{
    public static class EncryptionService
    {
        public static void CreateAesKeyAndIv(string path)
        {
            // Only null or empty is rejected here. A whitespace path passes on to the file checks.
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            var keyPath = Path.Combine(path + @"\key");
            var ivPath = Path.Combine(path + @"\iv");

            // If either file already exists, nothing is generated, so an existing key or IV is
            // never overwritten.
            if (File.Exists(keyPath) || File.Exists(ivPath))
            {
                return;
            }

            // Aes.Create produces a fresh random key and IV. With the platform defaults, that is a
            // 32-byte key and a 16-byte IV.
            using (Aes myAes = Aes.Create())
            {
                var key = myAes.Key;
                var iv = myAes.IV;

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                if (!File.Exists(keyPath) && !File.Exists(ivPath))
                {
                    // The bytes are written unencoded, in the same form that Encrypt and Decrypt
                    // take as their key and iv arguments.
                    File.WriteAllBytes(keyPath, key);
                    File.WriteAllBytes(ivPath, iv);
                }
            }
        }

        public static string Encrypt(string plainText, byte[] key, byte[] iv)
        {
            // Whitespace-only text is rejected as well as null and empty, so a blank string is
            // never encrypted.
            if (string.IsNullOrWhiteSpace(plainText))
                throw new ArgumentNullException("plainText");

            byte[] encrypted;

            using (var csp = new AesCryptoServiceProvider())
            {
                csp.Key = key;
                csp.IV = iv;
                var encryptor = csp.CreateEncryptor(csp.Key, csp.IV);

                using (var msEncrypt = new MemoryStream())
                {
                    // The writer and crypto stream are disposed before ToArray runs. That disposal
                    // flushes the final padded block, which a read taken inside the using blocks
                    // would lack.
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                        using (var swEncrypt = new StreamWriter(csEncrypt))
                            swEncrypt.Write(plainText);
                    encrypted = msEncrypt.ToArray();
                }
            }

            return Convert.ToBase64String(encrypted);
        }

        public static string Decrypt(string cipherText, byte[] key, byte[] iv)
        {
            if (string.IsNullOrWhiteSpace(cipherText))
                throw new ArgumentNullException("cipherText");

            string plaintext;
            
            // Text that is not valid Base64 throws FormatException here, before any AES work
            // starts.
            var textToDecrypt = Convert.FromBase64String(cipherText);

            using (var csp = new AesCryptoServiceProvider())
            {
                csp.Key = key;
                csp.IV = iv;
                var decryptor = csp.CreateDecryptor(csp.Key, csp.IV);

                using (var msDecrypt = new MemoryStream(textToDecrypt))
                {
                    using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (var srDecrypt = new StreamReader(csDecrypt))
                        {
                            // The reader's default UTF-8 decoding matches the default encoding of
                            // the StreamWriter used in Encrypt.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }

            return plaintext;
        }

        public static string EncryptDelphi(string plainText)
        {
            // The encoding is taken directly from the provider instance, so code page 1252 is
            // available without registering the provider globally.
            var codePage1252 = System.Text.CodePagesEncodingProvider.Instance.GetEncoding(1252);
            var bytes = codePage1252.GetBytes(plainText);
            var xor = new byte[bytes.Length];
            for (var i = 0; i < bytes.Length; i++)
            {
                // XOR with 255 flips all eight bits. For example, 'A' (65) becomes 190.
                xor[i] = (byte)(bytes[i] ^ 255);
            }
            // Converting to UTF-8 and then decoding yields the same text as reading the inverted
            // bytes as Windows-1252, so the result can contain non-ASCII characters.
            var utf = Encoding.Convert(codePage1252, Encoding.UTF8, xor);
            return Encoding.UTF8.GetString(utf);
        }

        public static string DecryptDelphi(string cypherText)
        {
            var codePage1252 = System.Text.CodePagesEncodingProvider.Instance.GetEncoding(1252);
            // This reverses the last step of EncryptDelphi and recovers the inverted Windows-1252
            // bytes from the string.
            var cypherBytes = Encoding.Convert(Encoding.UTF8, codePage1252, Encoding.UTF8.GetBytes(cypherText));
            var xor = new byte[cypherBytes.Length];
            for (var i = 0; i < cypherBytes.Length; i++)
            {
                // For a byte, 255 minus the value equals XOR with 255, so 190 returns to 65,
                // undoing EncryptDelphi.
                xor[i] = (byte)(255 - cypherBytes[i]);
            }
            return codePage1252.GetString(xor);
        }
    }
}
