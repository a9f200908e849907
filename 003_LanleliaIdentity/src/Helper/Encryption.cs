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
    }
}
