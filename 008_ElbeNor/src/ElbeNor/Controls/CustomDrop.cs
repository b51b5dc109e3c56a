/*
 * Declares the delegate shape for handlers that receive dropped drag-and-drop data.
 */
using System.Windows;

namespace ElbeNor.Controls
{
    public class CustomDrop
    {
        public delegate void CustomDropHandler(IDataObject data);
    }
}
