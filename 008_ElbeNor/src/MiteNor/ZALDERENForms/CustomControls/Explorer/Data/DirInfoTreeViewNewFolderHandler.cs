/*
 * Creates a new folder under the tree item the command targeted, or under the current directory
 * when there is no target item. It then expands the relevant nodes, and after 100 ms selects the
 * new child and starts editing its name.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using ElbeNor.Utils;
using MiteNor.ZALDERENForms.CustomControls.Explorer.IO;
using MiteNor.ZALDERENForms.CustomControls.Explorer.ViewModel;
using MiteNor.Utilities;

namespace MiteNor.ZALDERENForms.CustomControls.Explorer.Data
{
    public class DirInfoTreeViewNewFolderHandler: IExplorerCommandHandler
    {
        public void Execute(IExplorerObjectInfo objectInfo, object parameter)
        {
            var parentDir = objectInfo.TargetItem as DirInfo;
            var currentDir = (objectInfo.Visual.DataContext as ExplorerWindowViewModel).CurrentDirectory;
            if (parentDir == null)
            {
                parentDir = currentDir;
            }

            // parentDir must be non-null here; with neither a target item nor a current directory,
            // its Path cannot be read.
            var nPath = FileSystemWrapper.CreateNewFolder(parentDir.Path);
            if (string.IsNullOrWhiteSpace(nPath))
            {
                return;
            }

            if (currentDir != null)
            {
                currentDir.IsExpanded = true;
            }
            // The parent is expanded as well when it differs from the current directory, so both
            // levels are opened.
            if (currentDir != parentDir)
            {
                parentDir.IsExpanded = true;
            }

            DeferredAction.Create(() =>
            {
                // Only the current directory's children (or the parent's when there is no current
                // directory) are searched, so a folder made under another node is not put into edit.
                var newDirInfo = ((objectInfo.Visual.DataContext as ExplorerWindowViewModel).CurrentDirectory ?? parentDir).Children.FirstOrDefault(x => x.Path.Equals(nPath));
                // When no matching child is found, selection and editing are left untouched.
                if (newDirInfo != null)
                {
                    var edit = objectInfo.EditingItems;
                    edit.NewItemPlaceholderPosition = NewItemPlaceholderPosition.None;
                    newDirInfo.IsSelected = true;
                    edit.EditItem(newDirInfo);
                }
            }).Defer(TimeSpan.FromMilliseconds(100));
        }
    }
}
