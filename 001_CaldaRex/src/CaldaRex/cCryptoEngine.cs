/*
 * Encrypts text with AES under a key and IV held in static fields and returns Base64, and decrypts
 * the reverse way. Both directions pass through Transform, which streams the bytes through a
 * CryptoStream into memory. Because the key and IV are static, any instance decrypts what another
 * produced.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CaldaRex
{
    /// <summary>
    /// Symmetric cipher (AES) of a text into Base64 and back.
    /// </summary>
    public class cCryptoEngine
    {
        /// <summary>
        /// Each string is 16 ASCII characters. That gives a 16-byte key (AES-128) and the 16-byte
        /// IV that AES needs.
        /// </summary>
        private static readonly byte[] mKey = Encoding.ASCII.GetBytes("CaldaRex.cCrypto");
        private static readonly byte[] mIV = Encoding.ASCII.GetBytes("cCryptoEngine.IV");

        public string Encrypt(string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            return Convert.ToBase64String(Transform(data, true));
        }

        public string Decrypt(string text)
        {
            byte[] data = Convert.FromBase64String(text);
            return Encoding.UTF8.GetString(Transform(data, false));
        }

        private byte[] Transform(byte[] data, bool encrypt)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform transform = encrypt ? aes.CreateEncryptor(mKey, mIV) : aes.CreateDecryptor(mKey, mIV))
            using (MemoryStream ms = new MemoryStream())
            {
                // The CryptoStream is disposed before ToArray so its final padded block is flushed
                // into the MemoryStream.
                using (CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
                {
                    cs.Write(data, 0, data.Length);
                }
                return ms.ToArray();
            }
        }
    }
}
