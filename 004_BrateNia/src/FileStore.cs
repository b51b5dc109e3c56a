using System;
using System.IO;
using System.IO.Compression;

namespace MiteNor.ZALDERENForms
{
    /// <summary>
    /// The store behind the .frmx container: a zip holding the form body, its info section and the
    /// attached files. An open container is unpacked into a working folder named after its form id.
    /// </summary>
    public class FileStore
    {
        private const string BodyEntry = "form.body";
        private const string InfoEntry = "form.info";

        private static string StoreRoot
        {
            get { return Path.Combine(Path.GetTempPath(), "ZALDERENFileStore"); }
        }

        /// <summary>
        /// Opens the container at path (a new, empty one for a blank or missing path) and returns its
        /// working folder.
        /// </summary>
        public string LoadFile(string path)
        {
            string workingDir = Path.Combine(StoreRoot, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(workingDir);
            if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
            {
                ZipFile.ExtractToDirectory(path, workingDir);
            }
            return workingDir;
        }

        public string GetFormInfo(string formId)
        {
            return ReadEntry(formId, InfoEntry);
        }

        public string GetFormContent(string formId)
        {
            return ReadEntry(formId, BodyEntry);
        }

        /// <summary>
        /// Copies the file into the container and returns the name it is stored under.
        /// </summary>
        public string AddAttachment(string formId, string path)
        {
            string dir = GetWorkingDir(formId);
            string name = Path.GetFileName(path);
            for (int i = 1; File.Exists(Path.Combine(dir, name)) || name == BodyEntry || name == InfoEntry; i++)
            {
                name = Path.GetFileNameWithoutExtension(path) + "_" + i + Path.GetExtension(path);
            }
            File.Copy(path, Path.Combine(dir, name));
            return name;
        }

        public bool SaveFile(string formId, string body, string info, string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }
            string dir = GetWorkingDir(formId);
            File.WriteAllBytes(Path.Combine(dir, BodyEntry), BrateNia.Utils.StringToByteArray(body));
            File.WriteAllBytes(Path.Combine(dir, InfoEntry), BrateNia.Utils.StringToByteArray(info));
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            ZipFile.CreateFromDirectory(dir, path);
            return true;
        }

        public void CloseFile(string formId)
        {
            Directory.Delete(GetWorkingDir(formId), true);
        }

        private static string GetWorkingDir(string formId)
        {
            return Path.Combine(StoreRoot, formId);
        }

        private static string ReadEntry(string formId, string entry)
        {
            string file = Path.Combine(GetWorkingDir(formId), entry);
            return File.Exists(file) ? BrateNia.Utils.ByteArrayToString(File.ReadAllBytes(file)) : string.Empty;
        }
    }
}
