using System;
using System.IO;
using System.Linq;
using System.Windows;
using MiteNor.ZALDERENForms.CustomControls.Explorer.IO;
using MiteNor.ZALDERENForms.CustomControls.Explorer.ViewModel;

namespace MiteNor.ZALDERENForms.CustomControls.Explorer.Data
{
    /// <summary>
    /// Cut and Copy put the selected paths on the clipboard as a file drop list, with the shell's
    /// preferred drop effect (Move for a cut). Paste copies or moves them into the selected folder,
    /// else into the folder shown.
    /// </summary>
    public class DirInfoClipboardHandler : IClipBoardHandler
    {
        public void Copy(IExplorerObjectInfo objectInfo)
        {
            SetClipboard(objectInfo, DragDropEffects.Copy);
        }

        public void Cut(IExplorerObjectInfo objectInfo)
        {
            SetClipboard(objectInfo, DragDropEffects.Move);
        }

        public void Paste(IExplorerObjectInfo objectInfo)
        {
            var target = objectInfo.TargetItem as DirInfo;
            if (target == null || target.DirType != DirObjectType.Directory)
                target = (objectInfo.Visual?.DataContext as ExplorerWindowViewModel)?.CurrentDirectory;
            var data = Clipboard.GetDataObject();
            if (target == null || data == null || !data.GetDataPresent(DataFormats.FileDrop))
                return;

            var effect = data.GetData(ExplorerViewContextMenu.DROP_FORMAT) as MemoryStream;
            bool move = effect != null && BitConverter.ToInt32(effect.ToArray(), 0) == (int)DragDropEffects.Move;
            FileSystemWrapper.MoveCopyFiles(target.Path, (string[])data.GetData(DataFormats.FileDrop), move, true);
            // Files cut are pasted once.
            if (move)
                Clipboard.Clear();
        }

        private static void SetClipboard(IExplorerObjectInfo objectInfo, DragDropEffects effect)
        {
            var paths = new System.Collections.Specialized.StringCollection();
            paths.AddRange(objectInfo.SelectedItems.OfType<DirInfo>().Select(d => d.Path).ToArray());
            if (paths.Count == 0)
                return;

            var data = new DataObject();
            data.SetFileDropList(paths);
            data.SetData(ExplorerViewContextMenu.DROP_FORMAT, new MemoryStream(BitConverter.GetBytes((int)effect)));
            Clipboard.SetDataObject(data, true);
        }
    }
}
