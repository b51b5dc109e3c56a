using System.Windows.Media;
using Color = System.Drawing.Color;

namespace ElbeNor.Utils.Converters
{
    public class Colour
    {


        /// <summary>
        /// Converts a <see cref="SolidColorBrush"/> to a <see cref="Color"/>.
        /// </summary>
        /// <param name="b">The <see cref="SolidColorBrush"/>.</param>
        /// <returns>The <see cref="Color"/>.</returns>
        public static System.Drawing.Color WPFBrushToColor(System.Windows.Media.SolidColorBrush b)
        {

            // Both types hold 8-bit ARGB channels, so the copy is exact and alpha is kept. A null
            // brush throws here.
            return Color.FromArgb(b.Color.A, b.Color.R, b.Color.G, b.Color.B);
        }


        /// <summary>
        /// Converts a <see cref="Color"/> to a <see cref="System.Windows.Media.Color"/>.
        /// </summary>
        /// <param name="c">The <see cref="Color"/>.</param>
        /// <returns>The <see cref="System.Windows.Media.Color"/>.</returns>
        public static System.Windows.Media.Color ColorToMediaColor(System.Drawing.Color c)
        {
            // A named colour such as Red arrives as plain channels; its name is not carried over.
            return System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B);
        }


    }
}
