/*
 * Encrypts a string to AES bytes and back. Both directions use the same Key and IV fields, so
 * DecryptBytesToString reverses EncryptString. Neither value changes between calls, so equal
 * inputs always produce equal output.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace EvvaBex.SaveLoad
{
    internal static class EncryptionHelper
    {
        private static readonly byte[] Key = Encoding.UTF8.GetBytes("12345678901234567890123456789012"); // 32 bytes for AES-256
        private static readonly byte[] IV = Encoding.UTF8.GetBytes("1234567890123456"); // 16 bytes

        public static byte[] EncryptString(string plainText)
        {
            using var aes = Aes.Create();
            aes.Key = Key;
            aes.IV = IV;

            using var encryptor = aes.CreateEncryptor();
            using var ms = new MemoryStream();
            // The writer and crypto stream are closed inside this block while ms stays open, so
            // ToArray still sees every byte, including the padded last block.
            using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
            using (var sw = new StreamWriter(cs))
            {
                sw.Write(plainText);
                sw.Flush();
                cs.FlushFinalBlock(); // Must be called for final padding block
                return ms.ToArray();
            }
        }

        /// <summary>
        /// The text is decoded as UTF-8, which matches the StreamWriter default used when
        /// encrypting.
        /// </summary>
        public static string DecryptBytesToString(byte[] cipherText)
        {
            using var aes = Aes.Create();
            aes.Key = Key;
            aes.IV = IV;

            using var decryptor = aes.CreateDecryptor();
            using var ms = new MemoryStream(cipherText);
            using var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read);
            using var sr = new StreamReader(cs);
            return sr.ReadToEnd();
        }
    }
}
