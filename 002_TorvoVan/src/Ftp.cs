/*
 * Lists the entry names in an FTP directory using a passive, binary, keep-alive request, and
 * returns them as a fully built list.
 */
using System.IO;
using System.Net;
using System.Collections.Generic;

namespace TorvoVan
{
    public class Ftp
    {
        public static IEnumerable<string> getFileList(string ftpAddress, ICredentials cred = null)
        {
            List<string> files = new List<string>();

            // When no credentials are given, an anonymous login is used.
            if (cred == null)
                cred = new NetworkCredential("anonymous", "anonymous");

            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(ftpAddress);
            request.Method = WebRequestMethods.Ftp.ListDirectory;
            request.Credentials = cred;
            request.UsePassive = true;
            request.UseBinary = true;
            request.KeepAlive = true;

            using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
            using (Stream responseStream = response.GetResponseStream())
            using (StreamReader reader = new StreamReader(responseStream))
            {
                // Each line of the ListDirectory response becomes one entry, in the order the
                // server sent them.
                while (!reader.EndOfStream)
                    files.Add(reader.ReadLine());
            }

            return files;
        }
    }
}
