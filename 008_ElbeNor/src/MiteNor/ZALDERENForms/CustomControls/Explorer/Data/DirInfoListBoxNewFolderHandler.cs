/*
 * Creates a new folder in the explorer's current directory from a ListBox and then puts it into
 * rename mode. The folder is created at once, while selection and editing are deferred 50 ms. If
 * the view model's child list has not picked up the folder by then, a DirInfo is built from disk
 * and added.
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
    public class DirInfoListBoxNewFolderHandler : IExplorerCommandHandler
    {
        public void Execute(IExplorerObjectInfo objectInfo, object parameter)
        {
            var directorysource = (objectInfo.Visual.DataContext as ExplorerWindowViewModel);
            var parentDir = directorysource.CurrentDirectory;
            string nPath = string.Empty;
            if (parentDir != null)
            {
                if (!FileSystemWrapper.IsValidDirectory(parentDir.Path))
                {
                    return;
                }

                // Nothing is created when there is no current directory or its path is not a valid
                // directory; nPath then stays empty and the method returns.
                nPath = FileSystemWrapper.CreateNewFolder(parentDir.Path);
            }

            if (string.IsNullOrWhiteSpace(nPath))
            {
                return;
            }

            var listbox = objectInfo.Visual as ListBox;
            if (listbox == null)
            {
                return;
            }

            DeferredAction.Create(() =>
            {
                // The new child is found by an exact, case-sensitive path match.
                var newDirInfo = (objectInfo.Visual.DataContext as ExplorerWindowViewModel).CurrentDirectory.Children.FirstOrDefault(x => x.Path.Equals(nPath));
                if (newDirInfo == null && Directory.Exists(nPath))
                {
                    newDirInfo = new DirInfo(new DirectoryInfo(nPath));
                    (objectInfo.Visual.DataContext as ExplorerWindowViewModel).CurrentDirectory.Children.Add(newDirInfo);
                }

                if (newDirInfo != null)
                {
                    var edit = objectInfo.EditingItems;
                    // After the item is selected and scrolled into view, EditItem starts editing
                    // it through the EditingItems collection view.
                    edit.NewItemPlaceholderPosition = NewItemPlaceholderPosition.None;
                    newDirInfo.IsSelected = true;
                    listbox.ScrollIntoView(newDirInfo);
                    listbox.SelectedItem = newDirInfo;
                    edit.EditItem(newDirInfo);
                }
            }).Defer(TimeSpan.FromMilliseconds(50));
        }
    }
}
