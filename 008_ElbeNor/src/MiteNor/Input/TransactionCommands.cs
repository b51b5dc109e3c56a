using System.Collections.Generic;
using System.Windows.Input; // ICommand.
using System.Windows; // DependencyObject
using System.Windows.Controls; //  Classes 
using System.Collections;// This is required for the IEnumerator
using System.Collections.ObjectModel; //  This is required for the ObservableCollection<T>

namespace MiteNor.Input
{
    /// <summary>
    /// Shared routed commands; elements invoke them by reference and an ancestor's CommandBinding
    /// supplies the handler.
    /// </summary>
    public static class TransactionCommands
    {
        public static RoutedUICommand Edit = new RoutedUICommand("Edit", "Edit", typeof(TransactionCommands));
        public static RoutedUICommand Cancel = new RoutedUICommand("Cancel", "Cancel", typeof(TransactionCommands));
        public static RoutedUICommand Commit = new RoutedUICommand("Commit", "Commit", typeof(TransactionCommands));
    }
}
