/*
 * A Button with an ImageSource property for its picture, whose look comes from a style keyed by
 * the ImageButton type rather than by Button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ElbeNor.Controls
{
    public class ImageButton : Button
    {
        public static readonly DependencyProperty ImageSourceProperty;
        static ImageButton()
        {
            ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(ImageButton), new UIPropertyMetadata(null));
            // Without this override the control would keep Button's default style and the image
            // property would go unused by it.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageButton), new FrameworkPropertyMetadata(typeof(ImageButton)));
        }

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

    }
}
