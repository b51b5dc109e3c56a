using System;
using System.IO;
using TorvoVan;
using MiraTix.CALTETIA.Common;

namespace MiraTix.Manager
{
    public class TemplateFile
    {
        public string Title { get; set; }

        public string State { get; set; }

        public VersionNumber Version { get; set; }

        public string DisplayName { get; set; }

        public string Hash { get; set; }

        public string FileNameNoExtension { get; set; }

        public TemplateFile()
        { }

        public TemplateFile(string filePath, bool loadInfoFromFile = true)
        {
            if (loadInfoFromFile)
            {
                initFromFile(filePath);
            }
            else
            {
                InitFromFileName(filePath);
            }
        }

        private void InitFromFileName(string filePath)
        {
            FileNameNoExtension = Path.GetFileNameWithoutExtension(filePath);

            var parts = GetPartsFromTemplateFileName(filePath);
            Title = parts[0];
            Version = new VersionNumber(parts[1]);
        }

        /// <summary>
        /// Initialises the class from the contents of a template file.
        /// </summary>
        /// <param name="filePath"></param>
        public void initFromFile(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentNullException(nameof(filePath));
            }
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("The specified file could not be found", filePath);
            }

            FileNameNoExtension = Path.GetFileNameWithoutExtension(filePath);
           
            var parts = GetPartsFromTemplateFileName(filePath);
            Title = parts[0];
            Version = new VersionNumber(parts[1]);

            var templateFtl = Property.LoadPropertyFromXmlFile(filePath);
            if (templateFtl == null)
            {
                throw new InvalidDataException("The specified template file is in an invalid format");
            }

            DisplayName = templateFtl.InspectionType;
            Hash = Security.ComputeSHA1Hash(filePath);
            // If DisplayName has no space (or is missing), the whole value is used as the state.
            int spacePos = DisplayName?.IndexOf(' ') ?? -1;
            State = spacePos == -1 ? DisplayName : DisplayName.Substring(0, spacePos);
        }

        /// <summary>
        /// Splits a "Title vVersion" name into a title and a version. The last 'v' followed by a digit is the split
        /// point, e.g. "Site Report v1.2" gives "Site Report " and "1.2".
        /// </summary>
        public static string[] GetPartsFromTemplateFileName(string fileName)
        {
            string[] parts = {string.Empty, string.Empty};
            string file = Path.GetFileNameWithoutExtension(fileName);
            if (file == null)
            {
                return parts;
            }

            // [Template Name][ v{Version.ToString()}]
            int versionPos = file.LastIndexOf('v');
            if (versionPos != -1 && versionPos + 1 < file.Length && char.IsDigit(file[versionPos + 1]))
            {
                parts[1] = file.Substring(versionPos + 1).Trim();
            }
            else
            {
                // With no version suffix, the whole name becomes the title and the version stays empty.
                versionPos = file.Length;
            }

            // The title keeps any trailing space before the 'v'; only the version part is trimmed.
            parts[0] = file.Substring(0, versionPos);

            return parts;
        }
    }
}
