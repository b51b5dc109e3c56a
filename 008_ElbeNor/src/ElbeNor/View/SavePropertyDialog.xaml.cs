/*
 * Code-behind for a save dialog that holds a RemoteFile until the window loads and then hands it
 * to its SavePropertyDialogViewModel. It can later drop that file and dispose the view model.
 */
using System.Windows;
using System.Windows.Input;

using ElbeNor.Controls;
using ElbeNor.Model;
using ElbeNor.Utils;
using ElbeNor.Utils.Extensions;
using ElbeNor.ViewModel;

namespace ElbeNor.View
{
    /// <summary>
    /// Interaction logic for SavePropertyDialog.xaml
    /// </summary>
    public partial class SavePropertyDialog : Window
    {
        RemoteFile _inspection;

        #region construct / destruct

        public SavePropertyDialog()
        {
            this.InitializeComponent();
            this.CloseOnResult();
        }

        public SavePropertyDialog(RemoteFile inspection)
        {
            this.InitializeComponent();
            this.CloseOnResult();
            _inspection = inspection;
        }
        #endregion

        void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is Window)
                DragMove();
        }

        /// <summary>
        /// The inspection is handed over at load time rather than in the constructor; without a
        /// view model it stays only in the field.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if(DataContext != null)
               (DataContext as SavePropertyDialogViewModel).Inspection = _inspection;
        }

        /// <summary>
        /// Clears the held inspection and disposes the view model when one is present.
        /// </summary>
        public void Dispose()
        {
            _inspection = null;

            if (DataContext != null)
                (DataContext as SavePropertyDialogViewModel).Dispose();
        }

    }
}
