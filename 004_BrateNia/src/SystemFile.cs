/*
 * Reads and writes a plain text file whose first line is kept whole as DataFilePath and whose
 * other lines are key=value pairs gathered into one dictionary. The constructor calls Load at
 * once, and Save writes the same layout back, with the path line first and then one "key = value"
 * line per entry. Unlike the sectioned file class, there are no headers and no check for an empty
 * path.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace BrateNia
{
    public class SystemFile : ZALDERENFile
    {
        private string m_DataFilePath;
        private Dictionary<string, string> m_FileData;

        public SystemFile(string pFilePath)
            : base(pFilePath)
        {
            m_DataFilePath = string.Empty;
            m_FileData = new Dictionary<string, string>();

            // Load the file.
            Load();
        }

        public string DataFilePath { get { return m_DataFilePath; } set { m_DataFilePath = value; } }

        public Dictionary<string, string> FileData { get { return m_FileData; } set { m_FileData = value; } }

        /// <summary>
        /// Replaces the dictionary contents with what is on disk. An empty file makes the first
        /// ReadLine return null, so DataFilePath becomes null and the dictionary stays empty.
        /// </summary>
        public override void Load()
        {
            m_FileData.Clear(); // Clear the dictionary before loading it again.

            using (TextReader tr = new StreamReader(FilePath))
            {
                // The first line is the data file path.
                m_DataFilePath = tr.ReadLine();

                char[] charSplitter = new char[] { '=' };

                while (tr.Peek() != -1)
                {
                    // Splits only at the first '='. Lines without '=' are skipped, trimmed keys
                    // and values are stored, and a repeated key makes Add throw ArgumentException.
                    string[] splitString = tr.ReadLine().Split(charSplitter, 2);
                    
                    if (splitString.Length > 1)
                    {
                        // Removed any carraige returns or new lines and assign key value pairs.
                        splitString[1] = splitString[1].Replace("\r", string.Empty).Replace("\n", string.Empty);
                        
                        m_FileData.Add(splitString[0].Trim(), splitString[1].Trim());
                    }
                }

                tr.Close();
            }
        }

        public override void Save()
        {
            using (TextWriter tw = new StreamWriter(FilePath, false))
            {
                // A null DataFilePath is written as an empty first line, because concatenating
                // null with a string gives just that string.
                tw.Write(m_DataFilePath + "\r\n");

                foreach (KeyValuePair<string, string> currentKeyPair in m_FileData)
                {
                    tw.Write(currentKeyPair.Key + " = " + currentKeyPair.Value + "\r\n");
                }

                tw.Flush();
                tw.Close();
            }
        }

        public override void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clears and nulls the path and the dictionary only on the isDisposing path, and only
        /// once, guarded by _isDisposed. After that, Load throws on the null dictionary.
        /// </summary>
        protected void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                if (!_isDisposed)
                {
                    m_DataFilePath = null;

                    if (m_FileData != null)
                    {
                        m_FileData.Clear();
                        m_FileData = null;
                    }

                    _isDisposed = true;
                }
            }
        }
    }
}
