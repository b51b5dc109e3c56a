/*
 * Provides file copy helpers that skip a copy when source and destination have the same SHA-1
 * hash, a directory walk that passes over folders it cannot read, and small path and delete
 * helpers. CopyFolderContentsIfDifferent feeds every file from GetFiles into CopyFileIfDifferent.
 * That method copies with overwrite when the destination is missing or its hash differs.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace TorvoVan
{
    public class IOWrapper
    {
        public static void CopyFileIfDifferent(string source, string destination)
        {
            if (string.IsNullOrWhiteSpace(source))
                throw new ArgumentNullException("source");

            if (string.IsNullOrWhiteSpace(destination))
                throw new ArgumentNullException("destination");

            if (!Microsoft.VisualBasic.FileIO.FileSystem.FileExists(destination))
                Microsoft.VisualBasic.FileIO.FileSystem.CopyFile(source, destination, true);
            else
            {
                // Both files are read in full to hash them; equal hex strings mean the copy is
                // skipped.
                string destHash = Security.ComputeSHA1Hash(destination);

                if (Security.ComputeSHA1Hash(source).Equals(destHash, StringComparison.CurrentCulture))
                    return;

                Microsoft.VisualBasic.FileIO.FileSystem.CopyFile(source, destination, true);
            }
        }

        public static void CopyFolderContentsIfDifferent(string source, string destination)
        {
            if (string.IsNullOrWhiteSpace(source))
                throw new ArgumentNullException("source");

            if (string.IsNullOrWhiteSpace(destination))
                throw new ArgumentNullException("destination");

            // If the user didn't create the destination directory, create it for them.
            if (!Microsoft.VisualBasic.FileIO.FileSystem.DirectoryExists(destination))
                Microsoft.VisualBasic.FileIO.FileSystem.CreateDirectory(destination);

            IEnumerable<string> sourceFiles = GetFiles(source, "*", SearchOption.AllDirectories);

            if (sourceFiles == null)
                return;

            foreach (string file in sourceFiles)
            {
                // Subfolder structure is flattened: each file lands directly in the destination
                // folder by name. Two files named a.txt in different subfolders therefore
                // overwrite each other, and the one visited later wins.
                string destFile = destination + Path.DirectorySeparatorChar + Path.GetFileName(file);
                CopyFileIfDifferent(file, destFile);
            }
        }

        /// <summary>
        /// Enumerates files, skipping folders that cannot be read.
        /// </summary>
        public static IEnumerable<string> GetFiles(string root, string searchPattern= "*", SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            // Walks depth-first with an explicit stack. Files are yielded lazily as each folder is
            // popped, so the listing work and any skipped errors happen while the caller iterates.
            Stack<string> pending = new Stack<string>();
            pending.Push(root);

            while (pending.Count != 0)
            {
                var path = pending.Pop();
                string[] files = null;

                try
                {
                    // The search pattern filters files only; with recursion on, every readable
                    // folder is descended. A folder that throws on listing yields nothing instead
                    // of failing.
                    files = Directory.GetFiles(path, searchPattern);
                }
                catch { }

                if (files != null && files.Length > 0)
                {
                    foreach (var file in files)
                    {
                        yield return file;
                    }
                }

                // If we're not operating in recursive mode, there is nothing left to push.
                if (searchOption == SearchOption.AllDirectories)
                {
                    try
                    {
                        string[] next = Directory.GetDirectories(path);
                        foreach (string subdir in next)
                        {
                            pending.Push(subdir);
                        }
                    }
                    catch { }
                }
            }
        }

        public static bool SafeFileDelete(string filePath)
        {
            // A blank path or a file that does not exist counts as success; false comes back only
            // when the delete throws.
            if (string.IsNullOrWhiteSpace(filePath))
                return true;

            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                return true;
            }
            catch{}

            return false;
        }

        public static string FileExists(string path)
        {
            // Does a case-insensitive lookup in the parent folder and returns the path as
            // enumerated, or null when no file matches.
            return Directory.EnumerateFiles(Path.GetDirectoryName(path))
                    .FirstOrDefault(f => f.Equals(path, StringComparison.InvariantCultureIgnoreCase));
        }

        public static string SafeFileName(string fileName, string replaceInvalidCharactersWith = "")
        {
            // Keeps letters, digits, braces, comma, underscore, dot, square brackets, space and
            // hyphen, so "a:b?.txt" becomes "ab.txt"; leading and trailing spaces are then
            // trimmed.
            string resultName = Regex.Replace(fileName, @"[^a-zA-Z0-9{},_.\] \[-]", replaceInvalidCharactersWith);

            return resultName.Trim();
        }
    }
}
