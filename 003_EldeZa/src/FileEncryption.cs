/*
 * Obscures bytes by shifting each one by a two-digit number read from a fixed digit string, adding
 * at even positions and subtracting at odd ones, and Decrypt reverses those shifts. String
 * overloads turn text into bytes, using ISO8859-1 unless an encoding is passed. All work then goes
 * through Encrypt(byte[]) or Decrypt(byte[], Encoding). No state persists between calls, and the
 * key position restarts on each call.
 */
using System;
using System.Text;

namespace EldeZa
{
    // class for file and content encryption and decryption
    public class FileEncryption
    {
        private const string EncryptKey =
            "1234567890123456789012345678901234567890";
        /// <summary>
        /// ISO8859-1 is single-byte, so text and byte arrays keep equal lengths.
        /// </summary>
        public const string EncodingName = "ISO8859-1";

        // encrypts the data using the EncryptKey
        // and converts it to an array of bytes
        public static byte[] Encrypt(string pData)
        {
            return Encrypt(Encoding.GetEncoding(EncodingName).GetBytes(pData));
        }

        public static byte[] Encrypt(string pData, Encoding encoding)
        {
            return Encrypt(encoding.GetBytes(pData));
        }

        public static byte[] Encrypt(byte[] pData)
        {

            var data = new byte[pData.Length];

            short attr = 0;
            var keyIndex = 0;
            for (var i = 0; i < pData.Length; i++)
            {
                // The key is read in overlapping two-character windows. Resetting once keyIndex
                // reaches Length - 1 keeps Substring inside the string, so positions cycle from 0
                // to Length - 2.
                if (keyIndex >= (EncryptKey.Length - 1))
                    keyIndex = 0;
                double keyPart = System.Convert.ToInt32(EncryptKey.Substring(keyIndex, 2));
                int value = pData[i];
                if (attr == 0)
                {
                    // Example: byte 250 plus key part 10 gives 260, which wraps to 5 after
                    // subtracting 255.
                    value = System.Convert.ToInt32(value + keyPart);
                    if (value > 255)
                        value -= 255;

                    attr = 1;
                }
                else
                {
                    value = System.Convert.ToInt32(value - keyPart);
                    if (value < 0)
                        value += 255;

                    attr = 0;
                }
                data[i] = (byte)value;
                keyIndex++;
            }
            return data;
        }


        public static string DecryptZALDERENFile(byte[] pData)
        {
            Encoding encoding = Encoding.GetEncoding(EncodingName);

            string stringData = encoding.GetString(pData, 0, pData.Length);
            // Drops everything up to and including the first CRLF. If there is no CRLF, IndexOf
            // returns -1, so only the first character is removed.
            stringData = stringData.Remove(0, stringData.IndexOf("\r\n", StringComparison.Ordinal) + 2);
            return Decrypt(encoding.GetBytes(stringData));
        }

        // decrypts the data using the EncryptKey
        // and converts it to a string
        public static string Decrypt(byte[] pData)
        {
            Encoding encoding = Encoding.GetEncoding(EncodingName);
            return Decrypt(pData, encoding);
        }

        public static string Decrypt(byte[] pData, Encoding encoding)
        {
            var data = new byte[pData.Length];

            short attr = 0;
            var keyIndex = 0;
            for (var i = 0; i < pData.Length; i++)
            {
                if (keyIndex >= (EncryptKey.Length - 1))
                    keyIndex = 0;
                double keyPart = System.Convert.ToInt32(EncryptKey.Substring(keyIndex, 2));
                int value = pData[i];
                // Decrypt mirrors Encrypt by subtracting at positions where Encrypt added.
                // Example: 5 minus 10 gives -5, and adding 255 restores 250.
                if (attr == 1)
                {
                    value = System.Convert.ToInt32(value + keyPart);
                    if (value > 255)
                        value -= 255;
                    attr = 0;
                }
                else
                {
                    value = System.Convert.ToInt32(value - keyPart);
                    if (value < 0)
                        value += 255;
                    attr = 1;
                }
                data[i] = (byte)value;
                keyIndex++;
            }
            return encoding.GetString(data);
        }

        public static string Decrypt(string encryptedText, Encoding encoding)
        {
            return Decrypt(encoding.GetBytes(encryptedText));

        }

        public static string Decrypt(string encryptedText)
        {
           Encoding encoding = Encoding.GetEncoding(EncodingName);
            return Decrypt(encryptedText, encoding);

        }

    }
}
