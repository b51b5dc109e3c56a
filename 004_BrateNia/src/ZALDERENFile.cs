/*
 * Gives subclasses a base that holds a file path and info object, with static helpers that choose
 * a concrete file type from a path. LoadFile checks the path and maps a .frmx extension to a
 * container file. For other files it tries an attachment file and falls back to a form file when
 * that constructor throws. GetFormTitle picks its reader by extension the same way.
 */
using System;
using System.IO;

namespace BrateNia
{
    public abstract class ZALDERENFile : IDisposable
    {
        protected bool _isDisposed;
        #region "Abstract Methods"
        public abstract void Load();
        public abstract void Save();
        public abstract void Dispose();

        #endregion

        #region "Constructors"
        protected ZALDERENFile()
        {

        }

        protected ZALDERENFile(string pFilePath)
            : this()
        {
            this.FilePath = pFilePath;
        }

        #endregion

        #region "Properties"
        public string FilePath { get; set; }
        public ZALDERENFileInfo Info { get; internal set; }
        #endregion

        #region "Methods"

        public void LoadInfoFromFile(string filePath)
        {
            
            this.Info = new ZALDERENFileInfo(filePath);
        }

        public static IADLFile LoadFile(string filePath)
        {
            IADLFile retVal = null;

            // Null, empty and whitespace-only paths are rejected before the file system is
            // checked.
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentNullException("filePath", "A Path to a file must be specified");
            }

            if(!File.Exists(filePath))
            {
                throw new FileNotFoundException("Could not find the file specified", filePath);
            }

            // The comparison ignores case, so both "a.frmx" and "A.FRMX" give a container file.
            if (Path.GetExtension(filePath).Equals(".frmx", StringComparison.CurrentCultureIgnoreCase))
            {
                retVal= new ZALDERENContainerFile(filePath);
                return retVal;
            }

            try
            {
                retVal = new ZALDERENAttachmentFile(filePath);

            }
            catch
            {
                // Any exception from the attachment constructor leads here, not only a format
                // mismatch; if this constructor also throws, that exception reaches the caller.
                retVal = new ZALDERENFormFile(filePath);
            }

            return retVal;
        }
        public static string GetFormTitle(string filePath)
        {
            try
            {
                // A null path throws on EndsWith and is caught, as are failures in either reader,
                // so the method then returns an empty string.
                return filePath.EndsWith(".frmx", StringComparison.CurrentCultureIgnoreCase) ? ZALDERENContainerFile.GetFormName(filePath) : ZALDERENFormFile.GetFormTitle(filePath);
            }
            catch
            {
                
            }
            return string.Empty;
        }

        public static ZALDERENFileInfo ZALDERENFileInfoFromFile(string filePath)
        {
         
            return new ZALDERENFileInfo(filePath);
        }
        #endregion
    }
}
