// Stand-in for Extended WPF Toolkit's Microsoft.Windows.Controls: only what the desktop app calls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Microsoft.Windows.Controls
{
    /// <summary>
    /// The toolkit's message box, shown through WPF's own.
    /// </summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageText)
        {
            return System.Windows.MessageBox.Show(messageText);
        }

        public static MessageBoxResult Show(string messageText, string caption)
        {
            return System.Windows.MessageBox.Show(messageText, caption);
        }

        public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button)
        {
            return System.Windows.MessageBox.Show(messageText, caption, button);
        }

        public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return System.Windows.MessageBox.Show(messageText, caption, button, icon);
        }

        public static MessageBoxResult Show(Window owner, string messageText, string caption, MessageBoxButton button)
        {
            return System.Windows.MessageBox.Show(owner, messageText, caption, button);
        }

        public static MessageBoxResult Show(Window owner, string messageText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return System.Windows.MessageBox.Show(owner, messageText, caption, button, icon);
        }
    }

    /// <summary>
    /// A text box that shows its Watermark, greyed, while it is empty.
    /// </summary>
    public class WatermarkTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register("Watermark", typeof(object), typeof(WatermarkTextBox), new PropertyMetadata(null, (d, e) => ((WatermarkTextBox)d).ShowWatermark()));

        public WatermarkTextBox()
        {
            TextChanged += (s, e) => ShowWatermark();
        }

        public object Watermark
        {
            get { return GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        private void ShowWatermark()
        {
            if (!string.IsNullOrEmpty(Text) || Watermark == null)
            {
                ClearValue(BackgroundProperty);
                return;
            }
            // This paints the ToString text of Watermark as a grey background brush. The toolkit
            // instead places Watermark as content in its template, so here a Watermark that is not
            // text still shows as text.
            Background = new VisualBrush(new TextBlock { Text = Watermark.ToString(), Foreground = Brushes.Gray, Margin = new Thickness(2, 0, 0, 0) })
            {
                Stretch = Stretch.None,
                AlignmentX = AlignmentX.Left
            };
        }
    }
}
