using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualBasic.FileIO;

namespace MiteNor.ZALDERENForms.CustomControls.Explorer.Data
{
    /// <summary>
    /// Deletes the selected files and folders: to the recycle bin, or for good when the parameter
    /// is true (Shift+Delete). The folder's monitor then drops them from the view.
    /// </summary>
    public class DirInfoDeleteHandler : IExplorerCommandHandler
    {
        public void Execute(IExplorerObjectInfo objectInfo, object parameter)
        {
            Delete(objectInfo.SelectedItems.OfType<DirInfo>().ToList(), true.Equals(parameter));
        }

        public static void Delete(IEnumerable<DirInfo> items, bool permanently)
        {
            var recycle = permanently ? RecycleOption.DeletePermanently : RecycleOption.SendToRecycleBin;
            foreach (var item in items)
            {
                try
                {
                    if (item.DirType == DirObjectType.Directory)
                        FileSystem.DeleteDirectory(item.Path, UIOption.OnlyErrorDialogs, recycle);
                    else if (item.DirType == DirObjectType.File)
                        FileSystem.DeleteFile(item.Path, UIOption.OnlyErrorDialogs, recycle);
                }
                catch (OperationCanceledException)
                {
                    // The user cancelled this one in the error dialog; the others go on.
                }
            }
        }
    }
}
