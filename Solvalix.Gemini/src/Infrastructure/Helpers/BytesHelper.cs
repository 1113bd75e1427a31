/*
 * Hashes strings with MD5 over their UTF-8 bytes, returning the hash either as raw bytes or as
 * lowercase hex, and compares byte arrays element by element.
 */
using System.Security.Cryptography;
using System.Text;

namespace Solvalix.Gemini.Infrastructure.Helpers
{
    public class BytesHelper
    {
        private static byte[] GetBytesFromString(string toBytes)
        {
            var ue = new UTF8Encoding();
            return ue.GetBytes(toBytes);
        }

        private static byte[] Hash(byte[] abValue)
        {
            var pHash = new MD5CryptoServiceProvider();
            return pHash.ComputeHash(abValue);
        }

        public static byte[] GetHashedBytes(string toEncrypt)
        {
            return Hash(GetBytesFromString(toEncrypt));
        }

        /// <summary>
        /// The method returns false if either array is null, including when both are. It returns
        /// false on a length mismatch or at the first differing byte.
        /// </summary>
        public static bool BytesAreSame(byte[] one, byte[] two)
        {
            if (one == null) return false;
            if (two == null) return false;

            if (one.Length != two.Length) return false;

            for (int ii = 0; ii < one.Length; ii++)
            {
                if (one[ii] != two[ii])
                {
                    return false;
                }
            }

            return true;
        }

        public static string GetHash(string input)
        {
            using (MD5 md5Hash = MD5.Create())
            {
                byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));
                var sBuilder = new StringBuilder();
                for (int i = 0; i < data.Length; i++)
                {
                    // Each byte becomes two lowercase hex digits (10 → "0a"), so the 16-byte hash
                    // gives 32 characters.
                    sBuilder.Append(data[i].ToString("x2"));
                }
                return sBuilder.ToString();
            }
        }
    }
}
