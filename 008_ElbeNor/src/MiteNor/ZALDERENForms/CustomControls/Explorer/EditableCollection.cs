/*
 * Static commands and attached properties drive in-place editing of the selected item of an
 * ItemsControl through the IEditableCollectionView that its Items provide. Edit opens an edit on
 * the first selected item, Cancel discards it, and Commit finishes it or hands over to a
 * CommitCommand attached to the control. Two attached flags make commit automatic: one reacts to
 * ListBox or TreeView selection changes, the other to a child element losing keyboard focus, and
 * both route to the same commit on the enclosing control. Every handler is static, so the only
 * per-control state is held in attached property values.
 */
using System.Linq;
using System.Windows;
using MiteNor.Input;
using ViewModelSupport;
using System.Windows.Input;
using System.Windows.Controls;
using MiteNor.Utilities;
using System.ComponentModel;

namespace MiteNor.ZALDERENForms.CustomControls.Explorer
{
    public class EditableCollection
    {
        // #Commands

        public static ICommand Edit = new DelegateCommand(edit);
        public static ICommand Cancel = new DelegateCommand(cancel);
        public static ICommand Commit = new DelegateCommand(commit);

        /// <summary>
        /// Each command expects the ItemsControl itself as its parameter, and any other parameter
        /// does nothing. Only the first selected item is edited, and nothing happens with no
        /// selection or while an edit is already open, so an edit in progress is never replaced.
        /// </summary>
        private static void edit(object parameter)
        {
            var itemsControl = parameter as ItemsControl;
            if (itemsControl == null) return;

            // ItemCollection implements IEditableCollectionView, so the control's own view is used
            // directly and edits apply to the items it shows.
            IEditableCollectionView collection = itemsControl.Items;
            var target = itemsControl.GetSelectedItems().OfType<object>().ToArray();
            if (target.Length == 0) return;

            if (collection.IsEditingItem) return;

            collection.EditItem(target[0]);
        }

        private static void cancel(object parameter)
        {
            var itemsControl = parameter as ItemsControl;
            if (itemsControl == null) return;

            IEditableCollectionView collection = itemsControl.Items;

            // Calling CancelEdit with no open edit is skipped by this guard.
            if (!collection.IsEditingItem) return;

            collection.CancelEdit();
        }

        /// <summary>
        /// An attached CommitCommand takes over completely. It receives the same ItemsControl and
        /// the view's CommitEdit is not called, so that command must end the edit itself if one is
        /// open.
        /// </summary>
        private static void commit(object parameter)
        {
            var itemsControl = parameter as ItemsControl;
            if (itemsControl == null) return;

            var command = GetCommitCommand(itemsControl);
            if (command != null)
            {
                command.Execute(parameter);
                return;
            }

            IEditableCollectionView collection = itemsControl.Items;

            // When no edit is open, for example after a selection change with nothing being
            // edited, commit returns without touching the view.
            if (!collection.IsEditingItem) return;

            collection.CommitEdit();
        }

        // #Attached Property

        /// <summary>
        /// Listen list box SelectionChanged &amp; commit automatically
        /// </summary>
        public static readonly DependencyProperty ListenToSelectionChangedProperty =
            DependencyProperty.RegisterAttached("ListenToSelectionChanged", typeof(bool), typeof(EditableCollection),
                new UIPropertyMetadata(false, (d, e) =>
                {
                    // True subscribes and false unsubscribes. Only ListBox and TreeView are
                    // handled, and for any other element the flag has no effect.
                    var listBox = d as ListBox;
                    if (listBox != null)
                    {
                        if ((bool)e.NewValue) listBox.SelectionChanged += editableCollection_SelectionChanged;
                        else listBox.SelectionChanged -= editableCollection_SelectionChanged;
                        return;
                    }

                    var treeView = d as TreeView;
                    if (treeView == null) return;

                    if ((bool)e.NewValue) treeView.SelectedItemChanged += editableCollection_SelectedItemChanged;
                    else treeView.SelectedItemChanged -= editableCollection_SelectedItemChanged;
                }));

        public static bool GetListenToSelectionChanged(DependencyObject obj)
        {
            return (bool)obj.GetValue(ListenToSelectionChangedProperty);
        }

        public static void SetListenToSelectionChanged(DependencyObject obj, bool value)
        {
            obj.SetValue(ListenToSelectionChangedProperty, value);
        }

        /// <summary>
        /// The sender is the ListBox whose selection moved, so an open edit on the previous item is
        /// committed at once.
        /// </summary>
        private static void editableCollection_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            commit(sender);
        }

        private static void editableCollection_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            commit(sender);
        }

        // #Attached Property

        /// <summary>
        /// Commit automatically when move keyboard focus away from list box (to the child of list box)
        /// </summary>
        public static readonly DependencyProperty IsChildOfEditableCollectionViewProperty =
            DependencyProperty.RegisterAttached("IsChildOfEditableCollectionView", typeof(bool), typeof(EditableCollection),
                new UIPropertyMetadata((d, e) =>
                {
                    // The focus handler is added only on a false-to-true change and removed
                    // whenever the value becomes false, so setting true twice does not subscribe
                    // twice.
                    var element = d as FrameworkElement;
                    if (element == null) return;

                    if (!(bool)e.OldValue && (bool)e.NewValue)
                    {
                        element.IsKeyboardFocusedChanged += EditableCollection_IsKeyboardFocusedChanged;
                        return;
                    }

                    if (!(bool)e.NewValue)
                    {
                        element.IsKeyboardFocusedChanged -= EditableCollection_IsKeyboardFocusedChanged;
                    }
                }));

        public static bool GetIsChildOfEditableCollectionView(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsChildOfEditableCollectionViewProperty);
        }

        public static void SetIsChildOfEditableCollectionView(DependencyObject obj, bool value)
        {
            obj.SetValue(IsChildOfEditableCollectionViewProperty, value);
        }

        /// <summary>
        /// Only focus loss commits. The nearest ItemsControl ancestor inside a tree is a
        /// TreeViewItem, so the search continues up to the TreeView, whose Items and CommitCommand
        /// apply. When no ancestor is found, commit receives null and returns.
        /// </summary>
        private static void EditableCollection_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var element = sender as UIElement;
            if (element == null) return;

            if ((bool)e.NewValue) return;

            var itemsControl = element.GetVisualAncestor<ItemsControl>();
            if (itemsControl is TreeViewItem)
                itemsControl = itemsControl.GetVisualAncestor<TreeView>();

            commit(itemsControl);
        }

        // #Attached Property

        /// <summary>
        /// You can overwrite Commit by CommitCommand when SelectionChanged or keyboard focus moving
        /// </summary>
        public static readonly DependencyProperty CommitCommandProperty =
            DependencyProperty.RegisterAttached("CommitCommand", typeof(ICommand), typeof(EditableCollection));

        /// <summary>
        /// The attached CommitCommand is read from the ItemsControl that commit receives, not from
        /// the focused child.
        /// </summary>
        public static ICommand GetCommitCommand(UIElement obj)
        {
            return (ICommand)obj.GetValue(CommitCommandProperty);
        }

        public static void SetCommitCommand(UIElement obj, ICommand value)
        {
            obj.SetValue(CommitCommandProperty, value);
        }
    }
}
