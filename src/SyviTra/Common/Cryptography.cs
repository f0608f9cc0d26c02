using System;
using System.Security.Cryptography;
using System.Text;

namespace SyviTra.Common
{
    /// <summary>
    /// Static class for encrypting and decrypting the values the product stores (list values, license files and key files).
    /// </summary>
    internal static class Cryptography
    {
        #region Member Variables
        /// <summary>
        /// AES key of the product.
        /// </summary>
        private static readonly byte[] Key =
        {
            0x00, 0x8E, 0x42, 0xB7, 0x0E, 0xA3, 0x27, 0xFC, 0x5E, 0x47, 0xFD, 0x06, 0xA8, 0x0D, 0xB3, 0x15,
            0x6F, 0xFD, 0x79, 0xC3, 0x81, 0x1A, 0x6A, 0xC3, 0x0F, 0xA9, 0x5C, 0xA9, 0x8F, 0x61, 0x23, 0xD1
        };

        /// <summary>
        /// Length of the initialization vector that starts each encrypted value.
        /// </summary>
        private const int IVLength = 16;
        #endregion

        #region Methods
        /// <summary>
        /// Encrypts a text with AES under a new initialization vector.
        /// </summary>
        /// <param name="plainText">The text to encrypt.</param>
        /// <returns>The initialization vector and the cipher text, as Base64 text.</returns>
        internal static string Encrypt(string plainText)
        {
            // Each call draws a fresh IV, so encrypting the same text twice gives different Base64
            // output. Decrypt reads the IV back from the first 16 bytes of the value, not from any
            // stored state.
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                aes.GenerateIV();
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
                    byte[] cipherBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);
                    // The layout is the IV (IVLength bytes) followed by the cipher text. For
                    // example, a 5-byte UTF-8 text pads to one 16-byte AES block, giving 32 bytes
                    // and 44 Base64 characters.
                    byte[] result = new byte[IVLength + cipherBytes.Length];
                    General.CopyBytes(aes.IV, result, 0, IVLength, 0);
                    General.CopyBytes(cipherBytes, result, 0, cipherBytes.Length, IVLength);
                    return Convert.ToBase64String(result);
                }
            }
        }

        /// <summary>
        /// Decrypts a text that Encrypt made.
        /// </summary>
        /// <param name="cipherText">The Base64 text to decrypt.</param>
        /// <returns>The plain text; empty for an empty text.</returns>
        internal static string Decrypt(string cipherText)
        {
            // Null or empty input returns empty text instead of throwing.
            if (string.IsNullOrEmpty(cipherText))
            {
                return string.Empty;
            }

            byte[] data = Convert.FromBase64String(cipherText);
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                aes.IV = General.ExtractBytes(data, 0, IVLength);
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    // Skips the IV prefix. The rest must be whole AES blocks with valid padding
                    // under this key, or the transform throws.
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, IVLength, data.Length - IVLength));
                }
            }
        }
        #endregion
    }
}
