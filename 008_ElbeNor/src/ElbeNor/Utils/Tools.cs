/*
 * Groups static helpers for the desktop app: graphics tier and OS checks, file and folder dialogs,
 * local IPv4 lookup, collision-free file and folder names, background removal of old log files,
 * and a form-encoded HTTP POST. Methods do not share state. GetUniqueFileName serves
 * CopyInSameDirectory, and GetIPs feeds GetFirstValidIPAddress. Most methods swallow failures and
 * return null, empty or unchanged values rather than throw. The exceptions are isDirectory,
 * CopyInSameDirectory and GetFileNameWithoutExtension, which let file-system and argument errors
 * through.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ElbeNor.Utils
{
    static class Tools
    {
        /// <summary>
        /// How powerfull can the hardware acceleration be?
        /// Tier 0 is worst, 2 is best.
        /// </summary>
        public static int Tier { get { return RenderCapability.Tier >> 16; } }
        /// <summary>
        /// Evaluated once, when the class is first used. Vista is NT major version 6, so later NT
        /// releases also qualify.
        /// </summary>
        public static bool IsWinVistaOrHigher = isWinVistaOrHigher();

        static bool isWinVistaOrHigher()
        {
            OperatingSystem os = Environment.OSVersion;
            return os.Platform == PlatformID.Win32NT && os.Version.Major >= 6;
        }

        public static string createTempFileName(string ext = "txt")
        {
            // GetTempFileName creates an empty .tmp file. ChangeExtension alters only the returned
            // string, so the returned path differs from that file's path.
            return Path.ChangeExtension(Path.GetTempFileName(), ext);
        }

        public static BitmapImage GetImage(string filename)
        {
            BitmapImage image = null;
            try
            {
                // The name is treated as a relative URI. Any failure to build the image yields
                // null.
                image = new BitmapImage(new System.Uri(filename, UriKind.Relative));
            }
            catch
            {
            }

            return image;
        }

        public static string OpenFolder(string description, string defaultPath = "")
        {
            using (System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog())
            {
                folderBrowserDialog1.Description = description;
                // Allow user to create a folder in the target location.
                folderBrowserDialog1.SelectedPath = defaultPath;
                folderBrowserDialog1.ShowNewFolderButton = true;
                // Only Cancel maps to an empty string. Every other dialog result returns the
                // selected path.
                return (System.Windows.Forms.DialogResult.Cancel == folderBrowserDialog1.ShowDialog()) ? string.Empty : folderBrowserDialog1.SelectedPath;
            }
        }

        public static string SaveFileDialog(string title, string initDir, string defaultFileName, string defaultExt)
        {
            using (System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog())
            {
                dialog.DefaultExt = defaultExt;
                dialog.AddExtension = true;
                dialog.AutoUpgradeEnabled = true;
                dialog.Title = title;
                dialog.FileName = defaultFileName;
                dialog.InitialDirectory = initDir;
                // Limits the dialog to .frm files. DefaultExt plus AddExtension append the
                // extension when the user omits it.
                dialog.Filter = "ZALDERENForms Files (*.frm)|*.frm";
                return dialog.ShowDialog() == System.Windows.Forms.DialogResult.Cancel ? string.Empty : dialog.FileName;
            }
        }

        public static IEnumerable<IPAddress> GetIPs()
        {
            List<IPAddress> ips = new List<IPAddress>();
            try
            {
                // Keeps only IPv4 addresses. Any DNS failure leaves the empty list.
                ips = Dns.GetHostEntry(Dns.GetHostName()).AddressList.Where((x) => x.AddressFamily == AddressFamily.InterNetwork).ToList();
            }
            catch
            {
            }

            return ips;
        }

        public static IPAddress GetFirstValidIPAddress()
        {
            var ips = GetIPs().ToArray();

            if (ips.Any())
            {
                return ips.Select(ip => new { ip, ipStr = ip.ToString() })
                    .Where(a => !a.ipStr.Equals("0.0.0.0") && !a.ipStr.StartsWith("169."))
                    .Select(a => a.ip).FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Gets the name of the directory. e.g Building/Building (2). Based on basename.
        /// </summary>
        /// <param name="baseName">Base name of the directory.</param>
        /// <returns>Unique Directory name</returns>
        public static string GetUniqueDirName(string baseName, string directoryToCheck)
        {
            // A blank base name is returned as is, without checking the directory.
            if (string.IsNullOrWhiteSpace(baseName))
                return baseName;

            int fileIndex = 2;

            string testDirName = baseName;

            // Returns only the name, not a full path. If "Building" and "Building (2)" both exist,
            // the loop tries "Building (3)" next and returns it.
            while (Directory.Exists(Path.Combine(directoryToCheck, testDirName)))
            {
                testDirName = string.Format("{0} ({1})", baseName, fileIndex);
                fileIndex++;
            }

            return testDirName;
        }

        /// <summary>
        /// Gets the name of the file. e.g Building.ext/Building (2).ext. Based on basename.
        /// </summary>
        /// <param name="baseName">Base name of the file.</param>
        /// <returns>Unique File name</returns>
        public static string GetUniqueFileName(string baseName, string ext, string directoryToCheck)
        {
            if (string.IsNullOrWhiteSpace(baseName))
                return baseName;

            int fileIndex = 2;

            string testDirName = baseName;
            // ext is appended verbatim, so it must include its dot, as Path.GetExtension supplies.
            // For example, "a" with ".txt" gives "a.txt", or "a (2).txt" when "a.txt" exists.
            string testFilePath = Path.Combine(directoryToCheck, testDirName) + ext;
            while (File.Exists(testFilePath))
            {
                testDirName = string.Format("{0} ({1})", baseName, fileIndex);
                testFilePath = Path.Combine(directoryToCheck, testDirName) + ext;
                fileIndex++;
            }

            return testDirName + ext;
        }

        public static void CopyInSameDirectory(string source)
        {
            if (string.IsNullOrWhiteSpace(source))
                return;

            string ext = Path.GetExtension(source);
            string name = Path.GetFileNameWithoutExtension(source);
            string dir = Path.GetDirectoryName(source);

            // For example, "report.txt" is copied to "report- Copy.txt", or to "report- Copy
            // (2).txt" when that name is taken.
            name = GetUniqueFileName(name + "- Copy", ext, dir);

            File.Copy(source, Path.Combine(dir, name));
        }

        /// <summary>
        /// Determines whether given path is a directory and exists.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <exception cref="System.IO.FileNotFoundException"></exception>
        public static bool isDirectory(string path)
        {
            // Throws for a missing path instead of returning false.
            return ((File.GetAttributes(path) & FileAttributes.Directory) == FileAttributes.Directory);
        }

        public static string GetFileNameWithoutExtension(string path, string ext)
        {
            // Slashes are normalised so the last separator is found for either style.
            path = path.Replace("/", "\\");
            int ind = path.LastIndexOf(ext);
            int start = path.LastIndexOf("\\") + 1;
            // When ext is absent, everything after the last separator is kept. For example,
            // "a/b/file.adli" with ".adli" gives "file", and "a/b/file" gives "file".
            if (ind == -1)
                ind = path.Length;
            return path.Substring(start, ind - start);
        }

        /// <summary>
        /// Matches a dotted IPv4 address with each part from 0 to 255, bounded by word breaks.
        /// </summary>
        readonly static Regex IS_IP_ADD = new Regex(@"\b(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b");

        public static void CleanUpOldLogs()
        {
            // Cleanup runs on a thread-pool thread so the caller does not wait on file deletion.
            System.Threading.ThreadPool.QueueUserWorkItem(cleanOutLogs);
        }

        static void cleanOutLogs(object arg)
        {
            string sPath = ElneVo.DebugLogger.Logger.LogDirectory;
            if (!Directory.Exists(sPath))
                return;

            // Selects .log files created more than 14 days before today's date.
            var files = Directory.GetFiles(ElneVo.DebugLogger.Logger.LogDirectory, "*.log").Where((f) => File.GetCreationTime(f).AddDays(14) < DateTime.Today);
            foreach (var item in files)
            {
                try
                {
                    File.Delete(item);
                }
                catch { }
            }
        }

        public static string ExecuteHttpRequest(string url, string data, out string error)
        {
            string result = string.Empty;
            error = string.Empty;

            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

                request.Method = "POST"; // for posting data to a php file

                // The body is sent as UTF-8 bytes, and ContentLength must equal that byte count,
                // not the string length.
                byte[] arrayRequestData = System.Text.Encoding.UTF8.GetBytes(data);

                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = arrayRequestData.Length;

                Stream requestStream = request.GetRequestStream();
                // write our data to the stream
                requestStream.Write(arrayRequestData, 0, arrayRequestData.Length);
                requestStream.Flush();
                // again, not really necessary
                requestStream.Close();

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                    {
                        result = sr.ReadToEnd();
                    }
                }
            }
            catch (WebException e)
            {
                // On an HTTP error the returned result stays empty and error carries the status
                // code and the response body.
                error = string.Empty;
                using (WebResponse response = e.Response)
                {
                    HttpWebResponse httpResponse = (HttpWebResponse)response;
                    // No response means the request never got an HTTP reply. In that case the
                    // marker text is returned as the result and error stays empty.
                    if (httpResponse == null)
                        return "Response Null";

                    error = "Error Code: " + httpResponse.StatusCode.ToString();
                    using (Stream responseStream = response.GetResponseStream())
                    {
                        error += "\n\r" + new StreamReader(responseStream).ReadToEnd();
                    }
                }
            }
            catch (Exception)
            {
                // Something failed
                // We can do the opposite here and show a MessageBox if you're a sadist
            }

            // Other failures leave both result and error empty.
            return result;
        }
    }
}
