using System;
using System.Security.Cryptography;
using System.Text;

namespace BDO.Utility
{
    internal static class Utility
    {
        /// <summary>
        /// Decrypts a branch connection string: Base64 of a 16-byte IV followed by the AES-256-CBC
        /// (PKCS7) cipher text, keyed with the SHA-256 of the UTF-8 passphrase.
        /// </summary>
        internal static string Decrypt(string cipherText, string passphrase)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            byte[] iv = new byte[16];
            Array.Copy(data, iv, iv.Length);
            using (SHA256 sha = SHA256.Create())
            using (Aes aes = Aes.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(passphrase));
                aes.IV = iv;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length));
            }
        }
    }
}
