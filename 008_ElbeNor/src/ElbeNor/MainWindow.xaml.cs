using System.Windows;
using ElbeNor.ViewModel;

namespace ElbeNor
{
    /// <summary>
    /// The app's window: it holds the main user input over a MainViewModel, which it loads once
    /// shown.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ((MainViewModel)DataContext).Load();
        }
    }
}
