using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using ElbeNor.Utils.Extensions;

namespace ElbeNor.Controls
{
    public class CustomContextMenu
    {
        public delegate void CustomContextMenuHandler(object sender, CustomContextMenu menu);

        private ContextMenu _menu;
        private readonly List<CustomContextMenuItem> _items = new List<CustomContextMenuItem>();

        public CustomContextMenu()
        {
        }

        public CustomContextMenu(ContextMenu menu)
        {
            SetMenu(menu);
        }

        /// <summary>
        /// The menu the items go into; each time it opens, every item's opening action runs first.
        /// </summary>
        public void SetMenu(ContextMenu menu)
        {
            if (_menu != null) _menu.Opened -= MenuOpened;
            _menu = menu;
            if (_menu == null) return;
            _menu.Opened += MenuOpened;
            foreach (CustomContextMenuItem item in _items) AddMenuItem(item.Item);
        }

        /// <summary>Adds an item, now or when the menu is set.</summary>
        public void AddItem(CustomContextMenuItem item)
        {
            if (item == null || _items.Contains(item)) return;
            _items.Add(item);
            AddMenuItem(item.Item);
        }

        private void MenuOpened(object sender, System.Windows.RoutedEventArgs e)
        {
            foreach (CustomContextMenuItem item in _items) item.IsOpeningAction?.Invoke(item);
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

    /// <summary>
    /// An item of a custom context menu and what it does each time the menu opens (show or hide
    /// itself, say); the action is given this item.
    /// </summary>
    public class CustomContextMenuItem
    {
        public CustomContextMenuItem(object item, Action<object> isOpeningAction)
        {
            Item = item;
            IsOpeningAction = isOpeningAction;
        }

        public object Item { get; private set; }
        public Action<object> IsOpeningAction { get; private set; }
    }

    /// <summary>A command that runs an action.</summary>
    public class CustomCommand : ICommand
    {
        private readonly Action _execute;

        public CustomCommand(Action execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }
}
