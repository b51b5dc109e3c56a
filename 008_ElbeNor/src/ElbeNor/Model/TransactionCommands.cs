/*
 * Defines three static WPF routed UI commands, Edit, Cancel and Commit, each owned by this class
 * and using its name as text.
 */
using System.Windows.Input;

namespace ElbeNor.Model {
	public static class TransactionCommands {
		public static RoutedUICommand Edit = new RoutedUICommand( "Edit", "Edit", typeof( TransactionCommands ) );
		public static RoutedUICommand Cancel = new RoutedUICommand( "Cancel", "Cancel", typeof( TransactionCommands ) );
		public static RoutedUICommand Commit = new RoutedUICommand( "Commit", "Commit", typeof( TransactionCommands ) );
	}
}
