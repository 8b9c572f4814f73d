using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Global
{
    /// <summary>
    /// AES with the program's fixed key: licence keys (URL-safe text) and the lines of the
    /// facet folder's action log. Each text carries its own random IV in front.
    /// </summary>
    public class SimplerAES
    {
        private static readonly byte[] key = { 243, 156, 226, 63, 95, 36, 60, 159, 31, 164, 45, 203, 62, 90, 10, 127,
                                               30, 228, 228, 15, 36, 212, 74, 17, 85, 119, 225, 148, 118, 199, 221, 170 };

        public string Encrypt(string unencrypted)
        {
            return Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(unencrypted)));
        }

        public string Decrypt(string encrypted)
        {
            return Encoding.UTF8.GetString(Decrypt(Convert.FromBase64String(encrypted)));
        }

        public string EncryptToUrl(string unencrypted)
        {
            return Encrypt(unencrypted).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        public string DecryptFromUrl(string encrypted)
        {
            string s = encrypted.Replace('-', '+').Replace('_', '/');
            return Decrypt(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '='));
        }

        private static byte[] Encrypt(byte[] plain)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.GenerateIV();
                using (MemoryStream ms = new MemoryStream())
                {
                    ms.Write(aes.IV, 0, aes.IV.Length);
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                        cs.Write(plain, 0, plain.Length);
                    return ms.ToArray();
                }
            }
        }

        private static byte[] Decrypt(byte[] data)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                byte[] iv = new byte[16];
                Array.Copy(data, iv, 16);
                aes.IV = iv;
                using (ICryptoTransform dec = aes.CreateDecryptor())
                    return dec.TransformFinalBlock(data, 16, data.Length - 16);
            }
        }
    }
}
