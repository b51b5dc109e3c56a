using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Collections.Generic;
using System.Drawing;   //NOTE! If removed, must remove references from project.
using System.Linq;

using EldeZa;
using TorvoVan;

namespace BrateNia
{
    public class Utils
    {
        public Utils()
        {
            
        }

        /// <summary>
        /// Generic function to convert a byte array into a string by using ISO-8859-1 encoding.
        /// </summary>
        /// <param name="data">Byte array that needs to be converted to a string</param>
        /// <returns></returns>
        public static string ByteArrayToString(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return string.Empty;
            }

            // ISO-8859-1 maps bytes 0–255 one-to-one onto characters. Converting there and back
            // keeps every byte and its position, which the byte offsets in the file rely on.
            return Encoding.GetEncoding("ISO8859-1").GetString(data);
        }

        public static byte[] StringToByteArray(string text)
        {
            return Encoding.GetEncoding("ISO8859-1").GetBytes(text);
        }

        /// <summary>
        /// Used to ensure that we can read a single ZALDEREN from an existing file decrypting it when needed.
        /// We don't check that it's an ZALDEREN file since Postie will need to be able to get a non encrypted ZALDEREN file in order
        /// to do its processing.
        /// Any encrypted files will be decrypted before being returned.
        /// </summary>
        /// <param name="pFullFilePath"></param>
        /// <returns></returns>
        public static string GetZALDERENFormData(string pFullFilePath)
        {
            // Any failure, such as a missing or locked file or a decryption error, returns an
            // empty string. Callers cannot tell this apart from an empty file.
            try
            {
                Encoding ISO_8859_1 = Encoding.GetEncoding("ISO8859-1");

                string formData = string.Empty;

                using (FileStream fStream = new FileStream(pFullFilePath, FileMode.Open))
                {
                    if (fStream.Length == 0)
                    {
                        return string.Empty;
                    }

                    byte[] data = new byte[fStream.Length];

                    int res = fStream.Read(data, 0, data.Length);
                    fStream.Close();

                    formData = ISO_8859_1.GetString(data);
                    
                    //Needs to be decrypted if encrypted
                    if (formData.StartsWith("ZALDERENForm File"))
                    {
                        formData = FileEncryption.DecryptZALDERENFile(data);                      
                    }
                }

                return formData;
            }
            catch (Exception)
            {
            }

            return string.Empty;
        }

        public static object[] LoadFormBodyFromString(string formBody)
        {
            // ISO-8859-1 maps characters 0–255 one-to-one onto bytes, so the bytes passed to
            // decryption match the string.
            byte[] formBytes = Encoding.GetEncoding("ISO8859-1").GetBytes(formBody);

            //Need to decrypt if encrypted
            if (formBody.StartsWith("ZALDERENForm File"))
            {
                formBody = FileEncryption.DecryptZALDERENFile(formBytes);
            }

            string formIdent = string.Empty;
            Dictionary<string, string> fieldsAndValues = new Dictionary<string, string>();

            using (StringReader sr = new StringReader(formBody))
            {
                // The first line is the form identifier. Each later line is "field=value", split
                // on the first '='.
                formIdent = sr.ReadLine();

                while (sr.Peek() != -1)
                {
                    string[] fieldVal = sr.ReadLine().Split(new[] { '=' }, 2);

                    if (fieldVal.Length > 1)
                    {
                        fieldVal[1] = fieldVal[1].Replace("\r", string.Empty).Replace("\n", string.Empty);
                        fieldVal[0] = fieldVal[0].Trim();
                        fieldVal[1] = fieldVal[1].Trim();
                        // For duplicate field names, the first value is kept. Lines without '='
                        // are skipped.
                        if (!fieldsAndValues.ContainsKey(fieldVal[0]))
                        {
                            fieldsAndValues.Add(fieldVal[0], fieldVal[1]);
                        }
                    }
                }
            }

            // Element 0 is the identifier string, and element 1 is the Dictionary<string, string>
            // of fields.
            return new object[] { formIdent, fieldsAndValues };
        }

        public static SystemFile GetZALDERENSystemFile()
        {
            return new SystemFile(WindowsRegistry.GetZALDERENInstallFolder() + "\\ZALDERENSystem.ini");
        }

        public static string GetDataFolderPath()
        {
            return GetZALDERENSystemFile().DataFilePath;
        }

        /// <summary>
        /// This slides a window the length of the flag through the array. Each match closes a
        /// section, and the flag bytes are left out of every section. The array must be at least as
        /// long as the flag. A flag at the very start produces an empty first section.
        /// </summary>
        public static List<List<byte>> SplitByteArrayOnFlag(byte[] pByteArray, byte[] pFlag)
        {
            List<List<byte>> splitData = new List<List<byte>>();
            byte[] compChars = new byte[pFlag.Length];
            List<byte> strData = new List<byte>();

            //Initialise the comparison characters
            for (int i = 0; i < pFlag.Length; i++)
            {
                compChars[i] = pByteArray[i];
            }

            for (int i = pFlag.Length; i < pByteArray.Length; i++)
            {
                //if byte array == pFlag then
                if (ByteArraysEqual(compChars, pFlag))
                {
                    //Record the section and create a new byte section
                    splitData.Add(strData);
                    strData = new List<byte>();
                    // Skips past the flag and refills the window with the bytes that follow it.
                    i += pFlag.Length - 1;

                    if (i >= pByteArray.Length)
                    {
                        for (int Index = i - pFlag.Length + 1; Index < pByteArray.Length; Index++)
                        {
                            strData.Add(pByteArray[Index]);
                        }
                        break;
                    }

                    for (int Index = 0; Index < compChars.Length; Index++)
                    {
                        compChars[Index] = pByteArray[i - compChars.Length + Index + 1];
                    }
                }
                else
                {
                    // The oldest byte in the window leaves it, so it belongs to the current
                    // section.
                    strData.Add(compChars[0]);
                    ShuffleDown(compChars, pByteArray[i]);
                }
            }

            //On end, check for any loose chars plus include the last data section
            if (!ByteArraysEqual(compChars, pFlag))
            {
                strData.AddRange(compChars);
            }

            if (strData.Count > 0)
            {
                splitData.Add(strData);
            }

            return splitData;
        }

        //Move bytes in byte array to the left and put in new byte pNewByte at the end of the array
        private static void ShuffleDown(byte[] pByteArray, byte pNewByte)
        {
            for (int i = 0; i < pByteArray.Length; i++)
            {
                if (i < pByteArray.Length - 1)
                {
                    pByteArray[i] = pByteArray[i + 1];
                }
                else
                {
                    pByteArray[i] = pNewByte;
                }
            }
        }

        /// <summary>
        /// Works in place on the list. The window is compared before byte i is shifted in, so a
        /// match covers indexes i - length to i - 1.
        /// </summary>
        public static void ReplaceBytePattern(List<byte> pByteArray, byte[] pCurrentPattern, byte[] pNewPattern)
        {
            if (pByteArray.Count < pCurrentPattern.Length)
            {
                return;
            }

            byte[] compChars = new byte[pCurrentPattern.Length];

            for (int i = 0; i < pCurrentPattern.Length; i++)
            {
                compChars[i] = pByteArray[i];
            }

            // The pass with i equal to Count compares the final window only.
            for (int i = pCurrentPattern.Length; i <= pByteArray.Count; i++)
            {
                //if byte array == pCurrentPattern then
                if (ByteArraysEqual(compChars, pCurrentPattern))
                {
                    for (int Index = 0; Index < compChars.Length; Index++)
                    {
                        // Removing from the highest index down keeps the indexes that remain
                        // valid.
                        pByteArray.RemoveAt(i - 1 - Index);
                    }

                    for (int Index = pNewPattern.Length - 1; Index > -1; Index--)
                    {
                        pByteArray.Insert(i - compChars.Length, pNewPattern[Index]);
                    }

                    //Decrement i by compChars.Length and increment by pNewPattern.Length
                    i -= compChars.Length;
                    // Moves i past the replacement text so the new bytes are never matched again.
                    i += pNewPattern.Length + compChars.Length - 1;

                    if (i >= pByteArray.Count)
                    {
                        return;
                    }

                    for (int Index = 0; Index < compChars.Length; Index++)
                    {
                        compChars[Index] = pByteArray[i - compChars.Length + Index + 1];
                    }
                }
                else if (i < pByteArray.Count)
                {
                    ShuffleDown(compChars, pByteArray[i]);
                }
            }
        }

        private static bool ByteArraysEqual(byte[] pByteArray1, byte[] pByteArray2)
        {
            bool equal = false;

            // Arrays of different lengths never compare equal.
            if (pByteArray1.Length != pByteArray2.Length)
            {
                return false;
            }

            bool found = false;

            for (int i = 0; i < pByteArray1.Length; i++)
            {
                if (pByteArray1[i] != pByteArray2[i])
                {
                    found = true;
                }
            }

            if (found == false)
            {
                equal = true;
            }

            return equal;
        }

        public static Image LoadImage(string pFilename)
        {
            Image i = null;

            // The file stream is closed once the Bitmap is built; the Bitmap keeps an in-memory copy.
            using (FileStream fs = new FileStream(pFilename, FileMode.Open))
            {
                MemoryStream ms = new MemoryStream();
                fs.CopyTo(ms);
                ms.Position = 0;
                i = LoadImage(ms);
            }

            return i;
        }

        /// <summary>
        /// The stream is read into a Bitmap, which takes no copy of it.
        /// </summary>
        public static Image LoadImage(Stream pImageStream)
        {
            return new Bitmap(pImageStream);
        }
    }
}
