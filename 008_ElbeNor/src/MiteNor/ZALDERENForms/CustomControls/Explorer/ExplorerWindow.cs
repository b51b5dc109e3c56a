using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using MiteNor.ZALDERENForms.CustomControls.Explorer.Data;

namespace MiteNor.ZALDERENForms.CustomControls.Explorer
{
    /// <summary>
    /// The explorer: the favourites and a folder tree beside the current folder's contents. Its
    /// DataContext is an ExplorerWindowViewModel; the context menus run the ExplorerViewContextMenu
    /// commands through the handlers attached to the tree and the list, and drops reach their drop
    /// handlers.
    /// </summary>
    public class ExplorerWindow : UserControl
    {
        public ContextMenu FolderViewMenu { get; } = new ContextMenu();
        public ContextMenu FolderTreeMenu { get; } = new ContextMenu();
        public TreeView FolderTree { get; } = new TreeView();
        public ListView FolderView { get; } = new ListView();
        public PinnedItemsControl PinnedItems { get; } = new PinnedItemsControl();

        public ExplorerWindow()
        {
            FolderTree.ItemTemplate = NameCell(new HierarchicalDataTemplate(typeof(DirInfo)) { ItemsSource = new Binding(DirInfo.ChildrenPropertyName) }, FolderTree);
            // Expanding a folder loads its children (DirInfo.IsExpanded). The tree's selection is its
            // own and moves the current folder; DirInfo.IsSelected is the list's, so a selection made
            // there (where the same DirInfo objects stand) does not navigate.
            FolderTree.ItemContainerStyle = new Style(typeof(TreeViewItem));
            FolderTree.ItemContainerStyle.Setters.Add(new Setter(TreeViewItem.IsExpandedProperty, new Binding(DirInfo.IsExpandedPropertyName) { Mode = BindingMode.TwoWay }));
            FolderTree.SetBinding(ItemsControl.ItemsSourceProperty, "SystemDirectorySource");
            FolderTree.SelectedItemChanged += (s, e) =>
            {
                if (e.NewValue is DirInfo dir && DataContext is ViewModel.ExplorerWindowViewModel vm) vm.CurrentDirectory = dir;
            };
            // The tree's New Folder renames there; its edit ends as the list's does, through the tree's commit.
            EditableCollection.SetListenToSelectionChanged(FolderTree, true);
            FolderTree.SetBinding(EditableCollection.CommitCommandProperty, "TreeViewEditCommit");

            // The view models act on DirInfo.IsSelected (MainViewModel.SelectedFiles).
            FolderView.ItemContainerStyle = new Style(typeof(ListViewItem));
            FolderView.ItemContainerStyle.Setters.Add(new Setter(ListBoxItem.IsSelectedProperty, new Binding(DirInfo.IsSelectedPropertyName) { Mode = BindingMode.TwoWay }));
            var columns = new GridView();
            columns.Columns.Add(new GridViewColumn { Header = "Name", CellTemplate = NameCell(new DataTemplate(typeof(DirInfo)), FolderView) });
            columns.Columns.Add(new GridViewColumn { Header = "Date Modified", DisplayMemberBinding = new Binding(nameof(DirInfo.DateModified)) });
            columns.Columns.Add(new GridViewColumn { Header = "Type", DisplayMemberBinding = new Binding(nameof(DirInfo.Ext)) });
            columns.Columns.Add(new GridViewColumn { Header = "Size", DisplayMemberBinding = new Binding(nameof(DirInfo.Size)) });
            FolderView.View = columns;
            FolderView.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((s, e) =>
            {
                if (e.OriginalSource is GridViewColumnHeader header && header.Column != null && DataContext is ViewModel.ExplorerWindowViewModel vm)
                    vm.Execute_SortByHeaderClicked(new object[] { CollectionViewSource.GetDefaultView(FolderView.ItemsSource), header.Column.Header });
            }));
            FolderView.SetBinding(ItemsControl.ItemsSourceProperty, "CurrentDirectory.Children");
            FolderView.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, "SelectedItem");
            FolderView.MouseDoubleClick += (s, e) => ExplorerViewContextMenu.OpenCommand.Execute(FolderView);
            // A rename ends when the selection or the keyboard focus moves, through the view model's commit.
            EditableCollection.SetListenToSelectionChanged(FolderView, true);
            FolderView.SetBinding(EditableCollection.CommitCommandProperty, "ListViewEditCommit");

            ExplorerViewContextMenu.SetOpenCommandHandler(FolderView, new DirInfoOpenHandler());
            ExplorerViewContextMenu.SetNewFolderHandler(FolderView, new DirInfoListBoxNewFolderHandler());
            ExplorerViewContextMenu.SetRefreshFolderHandler(FolderView, new DirInfoRefreshFolderHandler());
            ExplorerViewContextMenu.SetDeleteCommandHandler(FolderView, new DirInfoDeleteHandler());
            ExplorerViewContextMenu.SetClipboardHandler(FolderView, new DirInfoClipboardHandler());
            ExplorerViewContextMenu.SetNewFolderHandler(FolderTree, new DirInfoTreeViewNewFolderHandler());
            ExplorerViewContextMenu.SetRefreshFolderHandler(FolderTree, new DirInfoRefreshFolderHandler());
            DragDrop.DragDrop.SetDropHandler(FolderView, new DirInfoDropHandler());
            DragDrop.DragDrop.SetDropHandler(FolderTree, new DirInfoDropHandler());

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

            // The favourites: a click opens one, its menu unpins it, a folder dropped on them is pinned.
            var open = new FrameworkElementFactory(typeof(Button));
            open.SetBinding(ContentControl.ContentProperty, new Binding(nameof(PinnedItem.Path)));
            open.SetBinding(ButtonBase.CommandProperty, new Binding("DataContext.FavouriteClick") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(PinnedItemsControl), 1) });
            open.SetBinding(ButtonBase.CommandParameterProperty, new Binding());
            PinnedItems.ItemTemplate = new DataTemplate(typeof(PinnedItem)) { VisualTree = open };
            PinnedItems.SetBinding(ItemsControl.ItemsSourceProperty, "PinnedItems");
            var unpin = new MenuItem { Header = "Unpin" };
            PinnedItems.ContextMenu = new ContextMenu { Items = { unpin } };
            PinnedItems.ContextMenuOpening += (s, e) => unpin.CommandParameter = (e.OriginalSource as FrameworkElement)?.DataContext as PinnedItem;
            unpin.SetBinding(MenuItem.CommandProperty, "UnpinItem");
            DragDrop.DragDrop.SetDropHandler(PinnedItems, new PinnedItemDropHandler());

            var up = new Button { Content = "Up" };
            up.SetBinding(ButtonBase.CommandProperty, "PreviousDirectory");

            var left = new DockPanel();
            DockPanel.SetDock(PinnedItems, Dock.Top);
            left.Children.Add(PinnedItems);
            left.Children.Add(FolderTree);
            var right = new DockPanel();
            DockPanel.SetDock(up, Dock.Top);
            right.Children.Add(up);
            right.Children.Add(FolderView);

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            Grid.SetColumn(right, 1);
            grid.Children.Add(left);
            grid.Children.Add(right);
            Content = grid;
        }

        /// <summary>
        /// The name, or while the item is in edit mode (Rename, New Folder) an edit box: Enter
        /// commits through EditableCollection (and DirInfo renames the file), Escape cancels. A
        /// folder can stand in the tree and in the list at once: the box of the view holding the
        /// edit takes the keyboard focus, and either box ends that one edit.
        /// </summary>
        private DataTemplate NameCell(DataTemplate template, ItemsControl view)
        {
            var name = new FrameworkElementFactory(typeof(TextBlock), "name");
            name.SetBinding(TextBlock.TextProperty, new Binding(nameof(DirInfo.Name)));
            var edit = new FrameworkElementFactory(typeof(TextBox), "edit");
            edit.SetBinding(TextBox.TextProperty, new Binding(nameof(DirInfo.Name)) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            edit.SetValue(VisibilityProperty, Visibility.Collapsed);
            edit.SetValue(EditableCollection.IsChildOfEditableCollectionViewProperty, true);
            edit.SetBinding(TagProperty, new Binding(DirInfo.IsInEditModePropertyName) { NotifyOnTargetUpdated = true });
            edit.AddHandler(Binding.TargetUpdatedEvent, new System.EventHandler<DataTransferEventArgs>((s, e) =>
            {
                var box = (TextBox)s;
                if (box.Tag is true && EditingView(box.DataContext) == view)
                    box.Dispatcher.BeginInvoke(DispatcherPriority.Input, new System.Action(() => box.Focus()));
            }));
            edit.AddHandler(KeyDownEvent, new KeyEventHandler((s, e) =>
            {
                if (e.Key == Key.Enter) EditableCollection.Commit.Execute(EditingView(((FrameworkElement)s).DataContext));
                else if (e.Key == Key.Escape) EditableCollection.Cancel.Execute(EditingView(((FrameworkElement)s).DataContext));
            }));
            var cell = new FrameworkElementFactory(typeof(Grid), "cell");
            cell.AppendChild(name);
            cell.AppendChild(edit);

            var editing = new DataTrigger { Binding = new Binding(DirInfo.IsInEditModePropertyName), Value = true };
            editing.Setters.Add(new Setter(VisibilityProperty, Visibility.Collapsed, "name"));
            editing.Setters.Add(new Setter(VisibilityProperty, Visibility.Visible, "edit"));
            template.VisualTree = cell;
            template.Triggers.Add(editing);
            return template;
        }

        /// <summary>The view holding the item's edit: the tree when its New Folder began it, else the list.</summary>
        private ItemsControl EditingView(object item)
        {
            return ((IEditableCollectionView)FolderTree.Items).CurrentEditItem == item ? (ItemsControl)FolderTree : FolderView;
        }

        private static MenuItem AddItem(ContextMenu menu, string name, string header, ICommand command)
        {
            var item = new MenuItem { Name = name, Header = header, Command = command };
            menu.Items.Add(item);
            return item;
        }
    }
}
