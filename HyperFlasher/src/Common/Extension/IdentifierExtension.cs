/*
 * Turns a byte array into lookup keys: a hex digest of all its bytes, and a Base64 excerpt taken
 * at a fixed offset before the array's end.
 */
using System;
using System.Security.Cryptography;

namespace HyperFlasher.Common.Extension
{
    static class IdentifierExtension
    {
        public static string GetIdentifier(this byte[] array)
        {
            if (array == null || array.Length == 0)
            {
                return null;
            }

            using (var md5 = MD5.Create()) // 128bit hash
            {
                md5.TransformFinalBlock(array, 0, array.Length);
                var hash = md5.Hash;

                // The dashes are stripped, which leaves 32 uppercase hex characters.
                return BitConverter.ToString(hash).Replace("-", "");
            }
        }

        public static string GetSerial(this byte[] array)
        {
            var serialSizeBytes = 544;

            if (array == null || array.Length <=  serialSizeBytes)
            {
                return null;
            }

            var serialBytes = new byte[32];
            // Copies 32 bytes starting 544 bytes before the end. For example, a 1000-byte array
            // gives bytes 456 to 487.
            Array.Copy(array, array.Length - serialSizeBytes, serialBytes, 0, 32);

            return Convert.ToBase64String(serialBytes);
        }
    }
}
