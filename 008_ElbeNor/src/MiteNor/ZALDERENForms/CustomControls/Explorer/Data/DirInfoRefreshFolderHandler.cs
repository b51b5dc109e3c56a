/*
 * Refreshes the view by setting ExplorerWindowViewModel.CurrentDirectory to null and then back to
 * the same DirInfo, so the second assignment is a real change of value rather than a same-value
 * set.
 */
using System.Windows;
using MiteNor.ZALDERENForms.CustomControls.Explorer.Data;
using MiteNor.ZALDERENForms.CustomControls.Explorer.IO;
using MiteNor.ZALDERENForms.CustomControls.Explorer.ViewModel;
using MiteNor.Utilities;

namespace MiteNor.ZALDERENForms.CustomControls.Explorer.Data
{
    public class DirInfoRefreshFolderHandler : IExplorerCommandHandler
    {
        public void Execute(IExplorerObjectInfo objectInfo, object parameter)
        {
            var viewModel = objectInfo.Visual.DataContext as ExplorerWindowViewModel;
            var currentDirectory = viewModel?.CurrentDirectory;
            if (currentDirectory == null)
            {
                return;
            }

            // A directory that is still loading is left alone.
            if (currentDirectory.IsLoading)
            {
                return;
            }

            viewModel.CurrentDirectory = null;
            viewModel.CurrentDirectory = currentDirectory;
        }
    }
}
