/*
 * Code-behind for a settings window backed by a SettingsViewModel. It tells the view model when
 * the window has loaded, commits text box edits on Return and toggles a misc section. It also
 * shows the connection panels that suit the chosen device connection type and lets the window be
 * dragged by its background.
 */
using ElbeNor.Utils;
using ElbeNor.ViewModel;
using MiraTix.Common;
using ElneVo;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace ElbeNor.View
{
    /// <summary>
    /// Interaction logic for Settings2.xaml
    /// </summary>
    public partial class Settings2 : Window
    {
        public Settings2()
        {
            InitializeComponent();
        }

        #region events

        private void rootSettings_Loaded(object sender, RoutedEventArgs e)
        {
            // SettingsLoaded is called when the root element raises Loaded, reaching the view
            // model through DataContext.
            SettingsViewModel viewmodel = this.DataContext as SettingsViewModel;
            viewmodel.SettingsLoaded();
        }

        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                TextBox textBox = (TextBox)sender;

                // Pushing the binding on Return writes the typed value to the source without
                // waiting for the binding's own update trigger; text boxes without a Text binding
                // are left alone.
                var binding = System.Windows.Data.BindingOperations.GetBindingExpression(textBox, TextBox.TextProperty);

                if (binding != null)
                    binding.UpdateSource();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (misc.Visibility == Visibility.Collapsed)
                misc.Visibility = Visibility.Visible;
            else
                misc.Visibility = Visibility.Collapsed;
        }

       
        private void deviceConnectType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns while gZALDERENSync is still null, which happens if the selection changes
            // before the named elements are connected.
            if(gZALDERENSync == null)
                return;

            DeviceConnectionType conType = (DeviceConnectionType)deviceConnectType.SelectedValue;

            // Both panels are shown again first. TCP then hides gTCP, USB hides gZALDERENSync, and
            // any other type shows both.
            gZALDERENSync.Visibility = Visibility.Visible;
            gTCP.Visibility = Visibility.Visible;

            if (conType == DeviceConnectionType.TCP)
            {
                gTCP.Visibility = Visibility.Collapsed;
            }


            if (conType == DeviceConnectionType.USB)
            {
                gZALDERENSync.Visibility = Visibility.Collapsed;
            }
        }

        #endregion

        private void Closeform_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (e.Source is Window)
            {
                DragMove();
            }
            // The base handler still runs after a drag, so other handling of the press is kept.
            base.OnMouseLeftButtonDown(e);
        }
    }
}
