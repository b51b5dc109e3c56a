/*
 * Code-behind for the About window, which calls CloseOnResult after loading and moves when its
 * background is dragged.
 */
using System.Windows;
using System.Windows.Input;
using ElbeNor.Utils.Extensions;

namespace ElbeNor.View
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        #region construct / destruct

        public About()
        {
            this.InitializeComponent();
            this.CloseOnResult();
        }
        #endregion


        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The drag starts only when the window itself is the event source, not one of its
            // child controls.
            if (e.Source is Window)
                DragMove();
        }
    }
}
