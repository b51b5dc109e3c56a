using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using Microsoft.VisualBasic.FileIO;

namespace MiteNor.ZALDERENForms.CustomControls.Explorer.IO
{
    /// <summary>
    /// What the explorer and its loader read of a node.
    /// </summary>
    public interface IDirInfo
    {
        string Name { get; }
        string Path { get; }
        string Parent { get; }
        string Ext { get; }
        DirObjectType DirType { get; }
        ICollection Children { get; }
    }

    /// <summary>
    /// Copies, cuts and pastes the explorer's selected items.
    /// </summary>
    public interface IClipBoardHandler
    {
        void Copy(IExplorerObjectInfo objectInfo);
        void Cut(IExplorerObjectInfo objectInfo);
        void Paste(IExplorerObjectInfo objectInfo);
    }

    /// <summary>
    /// The file system operations of the explorer.
    /// </summary>
    public static class FileSystemWrapper
    {
        public const string NewFolderName = "New folder";

        public static bool IsDirectory(string path)
        {
            return !string.IsNullOrWhiteSpace(path) && Directory.Exists(path);
        }

        /// <summary>The last segment of a path: a folder's or a file's name.</summary>
        public static string GetName(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return string.Empty;
            string trimmed = path.TrimEnd('\\', '/');
            string name = System.IO.Path.GetFileName(trimmed);
            return string.IsNullOrEmpty(name) ? path : name;
        }

        public static string GetNameWithoutExtension(string path)
        {
            return System.IO.Path.GetFileNameWithoutExtension(GetName(path));
        }

        /// <summary>A path naming a server only, such as \\server.</summary>
        public static bool IsUncServer(string path)
        {
            return !string.IsNullOrWhiteSpace(path) && path.StartsWith(@"\\") && path.TrimEnd('\\').Substring(2).IndexOf('\\') == -1 && path.Trim('\\').Length > 0;
        }

        /// <summary>An existing folder that files can be written into.</summary>
        public static bool IsValidDirectory(string path)
        {
            return IsDirectory(path) && !IsSpecialFolder(path);
        }

        /// <summary>A system folder (Windows, program files, the system drive's root) that the explorer leaves alone.</summary>
        public static bool IsSpecialFolder(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return false;
            string full = System.IO.Path.GetFullPath(path).TrimEnd(System.IO.Path.DirectorySeparatorChar);
            return new[] { Environment.SpecialFolder.Windows, Environment.SpecialFolder.System, Environment.SpecialFolder.ProgramFiles, Environment.SpecialFolder.ProgramFilesX86 }
                .Select(Environment.GetFolderPath)
                .Where(f => !string.IsNullOrEmpty(f))
                .Any(f => string.Equals(f.TrimEnd(System.IO.Path.DirectorySeparatorChar), full, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Makes "New folder" (or "New folder (2)", ...) in the parent and returns its path.</summary>
        public static string CreateNewFolder(string parent)
        {
            string path = System.IO.Path.Combine(parent, NewFolderName);
            for (int i = 2; Directory.Exists(path) || File.Exists(path); i++)
            {
                path = System.IO.Path.Combine(parent, string.Format("{0} ({1})", NewFolderName, i));
            }
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>Starts the program with the files as its arguments.</summary>
        public static void OpenWith(string program, IEnumerable<string> files)
        {
            Process.Start(program, string.Join(" ", files.Select(f => "\"" + f + "\"")));
        }

        /// <summary>Makes a shortcut to the path in the folder: a .url file pointing at it.</summary>
        public static string CreateLinkIn(string folder, string path)
        {
            string link = System.IO.Path.Combine(folder, GetName(path) + " - Shortcut.url");
            File.WriteAllLines(link, new[] { "[InternetShortcut]", "URL=file:///" + path.Replace('\\', '/') });
            return link;
        }

        /// <summary>Moves or copies files and folders into the target folder, keeping their names.</summary>
        public static void MoveCopyFiles(string targetFolder, IEnumerable<string> paths, bool move, bool showUI)
        {
            UIOption ui = showUI ? UIOption.AllDialogs : UIOption.OnlyErrorDialogs;
            foreach (string path in paths)
            {
                string destination = System.IO.Path.Combine(targetFolder, GetName(path));
                // Pasted or copied into its own folder, an item stays where it is.
                if (string.Equals(destination, path, StringComparison.OrdinalIgnoreCase))
                    continue;
                // Pasted into itself or into a folder inside it, a folder stays where it is.
                char separator = System.IO.Path.DirectorySeparatorChar;
                if ((targetFolder.TrimEnd(separator) + separator).StartsWith(path.TrimEnd(separator) + separator, StringComparison.OrdinalIgnoreCase))
                    continue;
                if (Directory.Exists(path))
                {
                    if (move) FileSystem.MoveDirectory(path, destination, ui);
                    else FileSystem.CopyDirectory(path, destination, ui);
                }
                else if (File.Exists(path))
                {
                    if (move) FileSystem.MoveFile(path, destination, ui);
                    else FileSystem.CopyFile(path, destination, ui);
                }
            }
        }
    }

    /// <summary>
    /// The computers of the local network that answer on it: the gateways and DNS servers of the
    /// network interfaces, as \\address.
    /// </summary>
    public class ShellNetworkComputers : IEnumerable<string>
    {
        public IEnumerator<string> GetEnumerator()
        {
            IEnumerable<string> addresses;
            try
            {
                addresses = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .SelectMany(n => n.GetIPProperties().GatewayAddresses.Select(g => g.Address).Concat(n.GetIPProperties().DnsAddresses))
                    .Select(a => @"\\" + a)
                    .Distinct()
                    .ToList();
            }
            catch (NetworkInformationException)
            {
                addresses = new string[0];
            }
            return addresses.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
