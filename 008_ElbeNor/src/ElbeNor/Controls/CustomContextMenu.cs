using System.Windows.Controls;
using ElbeNor.Utils.Extensions;

namespace ElbeNor.Controls
{
    public class CustomContextMenu
    {
        public delegate void CustomContextMenuHandler(object sender, CustomContextMenu menu);

        private readonly ContextMenu _menu;

        public CustomContextMenu(ContextMenu menu)
        {
            _menu = menu;
        }

        /// <summary>
        /// Inserts at the top of the menu. A null menu, a null item or an item already present is
        /// ignored, so repeated calls add nothing twice.
        /// </summary>
        public void AddMenuItem(object item)
        {
            if(_menu == null || item == null)
                return;

            if(_menu.Items.FindIndex(item) != -1)
                return;

            _menu.Items.Insert(0, item);
        }
    }
}
