using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CustomAction
{
    /// <summary>
    /// AES-128 (CBC) encryption of a password with a 16-character key and IV, as Base64 text.
    /// </summary>
    class EncryptPassword
    {
        public static string Encrypt(string text, string key, string iv)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(key);
                aes.IV = Encoding.UTF8.GetBytes(iv);
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] plain = Encoding.UTF8.GetBytes(text);
                    return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
                }
            }
        }
    }
}
