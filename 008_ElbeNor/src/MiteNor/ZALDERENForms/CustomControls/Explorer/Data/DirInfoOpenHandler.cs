/*
 * Opens the first DirInfo returned from the ItemsControl's selected items through the
 * ExplorerWindowViewModel; any further selected items are ignored, and nothing happens when there
 * is no view model or no selected DirInfo.
 */
using System.Linq;
using System.Windows.Controls;
using MiteNor.Utilities;
using MiteNor.ZALDERENForms.CustomControls.Explorer.ViewModel;


namespace MiteNor.ZALDERENForms.CustomControls.Explorer.Data
{
    public class DirInfoOpenHandler : IExplorerCommandHandler
    {
        public void Execute(IExplorerObjectInfo objectInfo, object parameter)
        {
            var viewModel = objectInfo.Visual.DataContext as ExplorerWindowViewModel;
            if (viewModel == null)
            {
                return;
            }

            var selectItems = (objectInfo.Visual as ItemsControl).GetSelectedItems().OfType<DirInfo>().ToList();
            if (selectItems.Count == 0)
            {
                return;
            }

            viewModel.Execute_Open(selectItems[0]);
        }
    }
}
