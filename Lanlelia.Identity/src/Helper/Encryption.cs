using System;
using System.Security.Cryptography;
using System.Text;

namespace Lanlelia.Identity.Helper
{
    public static class Encryption
    {
        /// <summary>
        /// The lower-case hex MD5 of the text's UTF-8 bytes.
        /// </summary>
        public static string Md5Hash(string text)
        {
            return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));
        }

        /// <summary>
        /// A salted PBKDF2-SHA256 hash of the password, stored as "salt.hash" in Base64.
        /// </summary>
        public static string HashPassword(string password)
        {
            var salt = RandomNumberGenerator.GetBytes(16);
            return $"{Convert.ToBase64String(salt)}.{Convert.ToBase64String(Pbkdf2(password, salt))}";
        }

        /// <summary>
        /// Whether the password matches a hash from HashPassword, or an MD5 hash stored before it.
        /// </summary>
        public static bool VerifyPassword(string password, string stored)
        {
            var parts = (stored ?? string.Empty).Split('.');
            if (parts.Length != 2)
            {
                return stored == Md5Hash(password);
            }
            return CryptographicOperations.FixedTimeEquals(Pbkdf2(password, Convert.FromBase64String(parts[0])), Convert.FromBase64String(parts[1]));
        }

        private static byte[] Pbkdf2(string password, byte[] salt)
        {
            return Rfc2898DeriveBytes.Pbkdf2(password, salt, 100000, HashAlgorithmName.SHA256, 32);
        }
    }
}
