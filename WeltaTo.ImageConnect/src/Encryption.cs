/*
 * Encrypts and decrypts strings with Triple DES, with Base64 text as the transport form. The key
 * is the ASCII bytes of secretPhrase and the IV is rgbIV. Encrypt and Decrypt use the same key and
 * IV, so the output of one is the input of the other.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace WeltaTo.ImageConnect
{
    class Encryption
    {                
        private static byte[] IV_24 = {37, 28, 19, 44, 25, 170, 122, 25, 25, 57, 127, 5, 22, 1, 66, 65, 14, 155, 224, 64, 9, 77, 18, 251 };
        private static byte[] rgbIV = { 81, 146, 155, 136, 213, 252, 95, 243, 135, 42, 57, 207, 89, 164, 35, 110, 116, 134, 212, 85, 246, 6, 55, 19, 53, 37, 115, 0, 0, 157, 120, 217 };

        /// <summary>
        /// Reverses Encrypt: Base64-decodes the text, decrypts it through a CryptoStream, and reads
        /// the plaintext back as text. Null or empty input returns null instead of throwing. Text
        /// that is not valid Base64 makes Convert.FromBase64String throw.
        /// </summary>
        internal static string Decrypt(string cryptedString, string iv)
        {
            if (String.IsNullOrEmpty(cryptedString))
            {
                return null;
            }

            string plain;
            TripleDESCryptoServiceProvider cryptoProvider = new TripleDESCryptoServiceProvider();

            // perform tripleDes decryption
            using (MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(cryptedString)))
            {
                // TripleDES takes a 16- or 24-byte key, so the ASCII length of secretPhrase must
                // be one of those for the decryptor to be created.
                CryptoStream cryptoStream = new CryptoStream(memoryStream,
                    cryptoProvider.CreateDecryptor(Encoding.ASCII.GetBytes(secretPhrase), rgbIV),
                    CryptoStreamMode.Read);
                using (StreamReader reader = new StreamReader(cryptoStream))
                    plain = reader.ReadToEnd();

                cryptoStream.Dispose();

            }

            return plain;
        }

        /// <summary>
        /// Returns null for null or empty input, so Decrypt never sees an empty ciphertext from
        /// here.
        /// </summary>
        internal static string Encrypt(string originalString, string iv)
        {
            if (String.IsNullOrEmpty(originalString))
            {
                return null;
            }
            TripleDESCryptoServiceProvider cryptoProvider = new TripleDESCryptoServiceProvider();
            string cryptedString;

            using (MemoryStream memoryStream = new MemoryStream())
            {
                CryptoStream cryptoStream = new CryptoStream(memoryStream,
                    cryptoProvider.CreateEncryptor(Encoding.ASCII.GetBytes(secretPhrase), rgbIV),
                    CryptoStreamMode.Write);
                using (StreamWriter writer = new StreamWriter(cryptoStream))
                {
                    writer.Write(originalString);
                    writer.Flush();
                    // FlushFinalBlock writes the last padded block, so the ciphertext must be read
                    // only after this call, or the final block would be missing.
                    cryptoStream.FlushFinalBlock();
                    writer.Flush();
                    // GetBuffer can be longer than the data written, so only the first Length
                    // bytes are encoded.
                    cryptedString = Convert.ToBase64String(memoryStream.GetBuffer(), 0, (int)memoryStream.Length);
                }

                cryptoStream.Dispose();

            }

            return cryptedString;
        }

        public static string secretPhrase
        {
            get
            {
                return "PLACEHOLDER_SECRET_24CHR";
            }
        }

    }
}
