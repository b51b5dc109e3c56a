using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using MiteNor.ZALDERENForms.CustomControls.Explorer.Data;

namespace MiteNor.ZALDERENForms.CustomControls.Explorer
{
    /// <summary>
    /// The explorer: a folder tree beside the current folder's contents. Its DataContext is an
    /// ExplorerWindowViewModel; the context menus run the ExplorerViewContextMenu commands through
    /// the handlers attached to the tree and the list.
    /// </summary>
    public class ExplorerWindow : UserControl
    {
        public ContextMenu FolderViewMenu { get; } = new ContextMenu();
        public ContextMenu FolderTreeMenu { get; } = new ContextMenu();
        public TreeView FolderTree { get; } = new TreeView();
        public ListView FolderView { get; } = new ListView();

        public ExplorerWindow()
        {
            var nameFactory = new FrameworkElementFactory(typeof(TextBlock));
            nameFactory.SetBinding(TextBlock.TextProperty, new Binding(nameof(DirInfo.Name)));
            FolderTree.ItemTemplate = new HierarchicalDataTemplate(typeof(DirInfo))
            {
                ItemsSource = new Binding(DirInfo.ChildrenPropertyName),
                VisualTree = nameFactory
            };
            FolderTree.SetBinding(ItemsControl.ItemsSourceProperty, "SystemDirectorySource");
            FolderTree.SelectedItemChanged += (s, e) =>
            {
                if (e.NewValue is DirInfo dir && DataContext is ViewModel.ExplorerWindowViewModel vm) vm.CurrentDirectory = dir;
            };

            FolderView.DisplayMemberPath = nameof(DirInfo.Name);
            FolderView.SetBinding(ItemsControl.ItemsSourceProperty, "CurrentDirectory.Children");
            FolderView.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, "SelectedItem");
            FolderView.MouseDoubleClick += (s, e) => ExplorerViewContextMenu.OpenCommand.Execute(FolderView);

            ExplorerViewContextMenu.SetOpenCommandHandler(FolderView, new DirInfoOpenHandler());
            ExplorerViewContextMenu.SetNewFolderHandler(FolderView, new DirInfoListBoxNewFolderHandler());
            ExplorerViewContextMenu.SetRefreshFolderHandler(FolderView, new DirInfoRefreshFolderHandler());
            ExplorerViewContextMenu.SetNewFolderHandler(FolderTree, new DirInfoTreeViewNewFolderHandler());
            ExplorerViewContextMenu.SetRefreshFolderHandler(FolderTree, new DirInfoRefreshFolderHandler());

            // ExplorerViewContextMenu enables and disables the items by these names.
            AddItem(FolderViewMenu, "lvOpen", "Open", ExplorerViewContextMenu.OpenCommand);
            AddItem(FolderViewMenu, "lvCut", "Cut", ExplorerViewContextMenu.CutToClipBoardCommand);
            AddItem(FolderViewMenu, "lvCopy", "Copy", ExplorerViewContextMenu.CopyToClipBoardCommand);
            AddItem(FolderViewMenu, "lvPaste", "Paste", ExplorerViewContextMenu.PasteFromClipBoardCommand);
            AddItem(FolderViewMenu, "lvDelete", "Delete", ExplorerViewContextMenu.DeleteCommand);
            AddItem(FolderViewMenu, "lvRename", "Rename", EditableCollection.Edit).CommandParameter = FolderView;
            AddItem(FolderViewMenu, "lvNewFolder", "New Folder", ExplorerViewContextMenu.NewFolderCommand);
            AddItem(FolderViewMenu, "lvRefreshFolder", "Refresh", ExplorerViewContextMenu.RefreshFolderCommand);
            MenuItem pin = AddItem(FolderViewMenu, "lvPin", "Pin", null);
            pin.SetBinding(MenuItem.CommandProperty, "PinItem");
            pin.SetBinding(MenuItem.CommandParameterProperty, "SelectedItem");
            AddItem(FolderTreeMenu, "lvNewFolder", "New Folder", ExplorerViewContextMenu.NewFolderCommand);
            AddItem(FolderTreeMenu, "lvRefreshFolder", "Refresh", ExplorerViewContextMenu.RefreshFolderCommand);
            ExplorerViewContextMenu.SetAttachContextMenu(FolderView, FolderViewMenu);
            ExplorerViewContextMenu.SetAttachContextMenu(FolderTree, FolderTreeMenu);

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            Grid.SetColumn(FolderView, 1);
            grid.Children.Add(FolderTree);
            grid.Children.Add(FolderView);
            Content = grid;
        }

        private static MenuItem AddItem(ContextMenu menu, string name, string header, ICommand command)
        {
            var item = new MenuItem { Name = name, Header = header, Command = command };
            menu.Items.Add(item);
            return item;
        }
    }
}
