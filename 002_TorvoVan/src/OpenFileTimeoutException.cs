/*
 * Exception that also carries the path of a file whose lock did not clear; FileFunctions throws it
 * after its lock retries run out.
 */
using System;

namespace TorvoVan
{
    public class OpenFileTimeoutException : Exception
    {
        private string m_Filename;
        public OpenFileTimeoutException(string pMessage, string pFilename)
            : base(pMessage)
        {
            m_Filename = pFilename;
        }

        public string Filename
        {
            get { return m_Filename; }
            set { m_Filename = value; }
        }
    }
}
