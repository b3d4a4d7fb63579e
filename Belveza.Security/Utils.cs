using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Belveza.Security
{
    /// <summary>
    /// Password encryption for configuration files and the hex digests Tomcat expects.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Marks encrypted text, so it can be told from a plain password.
        /// </summary>
        private const string m_marker = "{AES}";

        private static readonly byte[] m_key = System.Security.Cryptography.SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("Belveza.Security.Utils"));

        /// <summary>
        /// Encrypts a password: the marker, then Base64 of the IV and the AES cipher text.
        /// </summary>
        public static string EncryptPassword(string password)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform enc = aes.CreateEncryptor(m_key, aes.IV))
            {
                byte[] data = Encoding.UTF8.GetBytes(password);
                return m_marker + Convert.ToBase64String(aes.IV.Concat(enc.TransformFinalBlock(data, 0, data.Length)).ToArray());
            }
        }

        /// <summary>
        /// Decrypts a password encrypted by <see cref="EncryptPassword"/>.
        /// </summary>
        public static string DecryptPassword(string encrypted)
        {
            byte[] data = Convert.FromBase64String(encrypted.Substring(m_marker.Length));

            using (Aes aes = Aes.Create())
            using (ICryptoTransform dec = aes.CreateDecryptor(m_key, data.Take(16).ToArray()))
            {
                return Encoding.UTF8.GetString(dec.TransformFinalBlock(data, 16, data.Length - 16));
            }
        }

        /// <summary>
        /// Whether the text was made by <see cref="EncryptPassword"/>.
        /// </summary>
        public static bool IsEncrypted(string text)
        {
            return text != null && text.StartsWith(m_marker, StringComparison.Ordinal);
        }

        /// <summary>
        /// Lower-case hex MD5 digest of the UTF-8 text.
        /// </summary>
        public static string MD5(string text)
        {
            return Hex(System.Security.Cryptography.MD5.Create(), text);
        }

        /// <summary>
        /// Lower-case hex SHA-256 digest of the UTF-8 text.
        /// </summary>
        public static string SHA256(string text)
        {
            return Hex(System.Security.Cryptography.SHA256.Create(), text);
        }

        private static string Hex(HashAlgorithm algorithm, string text)
        {
            using (algorithm)
            {
                return String.Concat(algorithm.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }
    }
}
