using System.Collections;// This is required for the IEnumerator
using System.Collections.Generic;
using System.Collections.ObjectModel; //  This is required for the ObservableCollection<T>
using System.Windows; // DependencyObject
using System.Windows.Controls; //  Classes 
using System.Windows.Controls.Primitives; // Selector
using System.Windows.Input; // ICommand.

namespace MiteNor.WPF.AttachedProperties
{
    public class DataGridAttached
    {
        /// <summary>
        /// DataGrid.Columns has no setter, so this attached property lets columns be supplied by a
        /// binding or style.
        /// </summary>
        public static readonly DependencyProperty GridColumnsProperty = DependencyProperty.RegisterAttached(
"GridColumns", typeof(ObservableCollection<DataGridColumn>), typeof(DataGridAttached), new FrameworkPropertyMetadata(onGridColumnsChanged));

        /// <summary>
        /// Get the Grid Columns for the datagrid.
        /// </summary>
        public static ObservableCollection<DataGridColumn> GetGridColumns(DependencyObject obj)
        {
            return (ObservableCollection<DataGridColumn>)obj.GetValue(GridColumnsProperty);
        }

        /// <summary>
        /// Set the Grid Columns for the datagrid.
        /// </summary>
        public static void SetGridColumns(DependencyObject obj, IEnumerable value)
        {
            obj.SetValue(GridColumnsProperty, value);
        }

        /// <summary>
        /// If the columns change this is handled here.
        /// </summary>
        private static void onGridColumnsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;
            if (dataGrid == null)
                return;

            // Auto-generation is turned off so generated columns never mix with the supplied ones.
            dataGrid.AutoGenerateColumns = false;

            // Runs on every change, so setting null leaves the grid with no columns.
            dataGrid.Columns.Clear(); //  clear off the columns.

            ObservableCollection<DataGridColumn> cols = (ObservableCollection<DataGridColumn>)e.NewValue;
            if (cols == null) return;

            // Columns are copied once; later changes to the collection are not followed, since
            // CollectionChanged is never handled.
            foreach (DataGridColumn col in cols)
            {
                dataGrid.Columns.Add(col);
            }
        }

        /// <summary>
        /// Inherits passes the command down the tree, so the callback runs on descendants too; only
        /// DataGrid instances get a handler.
        /// </summary>
        public static readonly DependencyProperty SelectionChangedProperty = DependencyProperty.RegisterAttached(
"SelectionChanged", typeof(ICommand), typeof(DataGridAttached), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectionChanged));

        /// <summary>
        /// Here we define the Get Selection Changed.
        /// </summary>
        public static ICommand GetSelectionChanged(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(SelectionChangedProperty);
        }

        /// <summary>
        /// Here we define the Selection Changed.
        /// </summary>
        public static void SetSelectionChanged(DependencyObject obj, ICommand value)
        {
            obj.SetValue(SelectionChangedProperty, value);
        }

        /// <summary>
        /// This is called when propery it initilised and set.
        /// </summary>
        private static void OnSelectionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            DataGrid control = sender as DataGrid;
            if (control == null) { return; }

            // Remove the handler if it exists to avoid memory leaks
            if (e.OldValue != null && e.NewValue == null)
            {
                // Delegates to the same static method compare equal, so this removes the one added
                // earlier.
                control.RemoveHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(control_SelectionChanged));
            }

            // Add the handler that will execute the attached command
            if (e.OldValue == null && e.NewValue != null)
            {
                // Only a null to non-null change adds the handler; swapping commands keeps it, and
                // the current command is read when the event fires.
                control.AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(control_SelectionChanged));
            }
        }

        private static void control_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The routed event bubbles, so selection changes from selectors inside the grid also
            // run the command.
            DataGrid control = sender as DataGrid;

            if (control == null)
                return;

            // Get the command and execute it, setting the selected items as the CommandParameter
            ICommand command = GetSelectionChanged(control);
            // CanExecute is not checked; the parameter is the grid's SelectedItems.
            if (command != null)
                command.Execute(control.SelectedItems);
        }

        private static void DetachSelectionChanged(Selector control)
        {
            control.SelectionChanged -= control_SelectionChanged;
        }

        private static void AttachSelectionChanged(Selector control)
        {
            control.SelectionChanged += control_SelectionChanged;
        }
    }
}
