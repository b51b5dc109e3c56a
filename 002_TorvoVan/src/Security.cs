/*
 * Hashes a file's full contents and returns the digest as uppercase hex; the MD5 and SHA-1 helpers
 * each pass a new algorithm to ComputeHash.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace TorvoVan
{
    public class Security
    {
        public static string ComputeMD5Hash(string fileName)
        {
            return ComputeHash(fileName, new MD5CryptoServiceProvider());
        }

        public static string ComputeSHA1Hash(string fileName)
        {
            return ComputeHash(fileName, new SHA1CryptoServiceProvider());
        }

        public static string ComputeHash(string fileName, HashAlgorithm hashAlgorithm)
        {
            using (FileStream stream = File.OpenRead(fileName))
                return BitConverter.ToString(hashAlgorithm.ComputeHash(stream)).Replace("-", "");
        }
    }
}
