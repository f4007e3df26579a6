using System.Security.Cryptography;
using System.Text;

namespace BloodDataExchange
{
    public static class PasswordGenerator
    {
        /// <summary>
        /// The alphabet leaves out look-alike characters such as I, O, l, 0 and 1.
        /// </summary>
        private const string Chars = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789";

        /// <summary>
        /// Each random byte picks one character, so a length of zero gives an empty string.
        /// </summary>
        public static string Generate(int length)
        {
            var bytes = new byte[length];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }
            var sb = new StringBuilder(length);
            foreach (var b in bytes)
            {
                sb.Append(Chars[b % Chars.Length]);
            }
            return sb.ToString();
        }
    }
}
