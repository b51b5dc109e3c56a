/*
 * Exposes static commands and WPF attached properties that let an explorer view share one context
 * menu and route its actions to handlers attached to the view. Assigning a ContextMenu through
 * AttachContextMenu hooks the menu's opening and closing events. On opening, the view is stored in
 * the static _uiElement, and items are enabled or disabled by name from the selection, the current
 * directory and which handlers are attached. Each command resolves its target as _uiElement, or
 * else the command parameter, reads that element's handler and passes it an ExplorerObjectInfo
 * built from the element. _uiElement is a single static field, so only one open menu's target is
 * tracked at a time.
 */
using MiteNor.ZALDERENForms.CustomControls.Explorer.IO;
using MiteNor.ZALDERENForms.CustomControls.Explorer.ViewModel;
using MiteNor.Input;
using ViewModelSupport;
using MiteNor.Utilities;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DragDrop = System.Windows.DragDrop;

namespace MiteNor.ZALDERENForms.CustomControls.Explorer
{
    /// <summary>
    /// Every member is static, so the only state is _uiElement, and it is shared by every element
    /// using these commands.
    /// </summary>
    public class ExplorerViewContextMenu
    {
        /// <summary>
        /// Name of the standard shell clipboard format that records the preferred drop effect (copy
        /// or move) for file data.
        /// </summary>
        public const string DROP_FORMAT = "Preferred DropEffect";
        /// <summary>
        /// Set when an attached menu opens and cleared when it closes. While it is set, it takes
        /// priority over any command parameter, so menu items act on the element that opened the
        /// menu.
        /// </summary>
        static UIElement _uiElement = null;

        #region Copy/Cut/Paste
        /// <summary>
        /// Requires either an open menu's element or a UIElement parameter; with neither, sender is
        /// null and the handler lookup dereferences it.
        /// </summary>
        private static void copyToClipBoard( object parameter )
        {
            // Parsed as _uiElement ?? (parameter as UIElement). A view invoking the command
            // directly passes itself as the parameter, and a parameter that is not a UIElement
            // yields null.
            UIElement sender = _uiElement ?? parameter as UIElement; //for FormsViews
            IClipBoardHandler handler = GetClipboardHandler( sender );

            // With no clipboard handler attached, the command does nothing.
            if ( handler != null )
                handler.Copy( new ExplorerObjectInfo( sender ) );

        }

        /// <summary>
        /// Same target resolution as copy, but forwards to the handler's Cut.
        /// </summary>
        private static void cutToClipBoard( object parameter )
        {
            UIElement sender = _uiElement ?? parameter as UIElement; //for FormsViews
            IClipBoardHandler handler = GetClipboardHandler( sender );

            if ( handler != null )
                handler.Cut( new ExplorerObjectInfo( sender ) );
        }

        /// <summary>
        /// Same target resolution as copy, but forwards to the handler's Paste.
        /// </summary>
        private static void pasteFromClipBoard( object parameter )
        {
            UIElement sender = _uiElement ?? parameter as UIElement; //for FormsViews
            IClipBoardHandler handler = GetClipboardHandler( sender );

            if ( handler != null )
                handler.Paste( new ExplorerObjectInfo( sender ) );

        }
        #endregion

        #region Deleting
        /// <summary>
        /// DelegateCommand wrappers so menu items and key bindings can bind to the static methods
        /// above.
        /// </summary>
        public static ICommand CopyToClipBoardCommand = new DelegateCommand( copyToClipBoard );
        public static ICommand CutToClipBoardCommand = new DelegateCommand( cutToClipBoard );
        public static ICommand PasteFromClipBoardCommand = new DelegateCommand( pasteFromClipBoard );

        public static ICommand DeleteCommand = new DelegateCommand( Delete );

        /// <summary>
        /// Passes isShiftDelete = true through to the delete handler; the handler decides what the
        /// flag changes.
        /// </summary>
        private static void ShiftDelete( object parameter )
        {
            doDelete( _uiElement ?? parameter, true );
        }

        private static void Delete( object parameter )
        {
            doDelete( _uiElement ?? parameter, false );
        }

        public static ICommand ShiftDeleteCommand = new DelegateCommand( ShiftDelete );

        /// <summary>
        /// Unlike the other commands, sender is cast rather than converted with as, so a
        /// non-UIElement parameter throws InvalidCastException when no menu is open. The same
        /// object is passed on to ExplorerObjectInfo.
        /// </summary>
        private static void doDelete( object sender, bool isShiftDelete )
        {
            IExplorerCommandHandler handler = GetDeleteCommandHandler( (UIElement)sender );
            if ( handler == null )
                return;
            handler.Execute( new ExplorerObjectInfo( sender ), isShiftDelete );

        }
        #endregion

        #region Open

        public static ICommand OpenCommand = new DelegateCommand( open );

        //Standard open command can bind to RoutedUICommand() to perform an open operation in the client context.
        private static void open( object parameter )
        {
            //Prefer raw/UI Element from _uiElement
            UIElement uiElement = _uiElement ?? parameter as UIElement; //for FormsViews
            // Open has two routes, a command attached through the Open property and a handler
            // attached through OpenCommandHandler; both are read before either runs.
            System.Windows.Input.ICommand actualOpenCommand = GetOpen( uiElement );
            IExplorerCommandHandler openCommandHandler = GetOpenCommandHandler( uiElement );
            IExplorerObjectInfo explorerObjectInfo = new ExplorerObjectInfo( uiElement );

            // When the view reports an edit in progress, open only commits that edit and returns,
            // and neither route runs.
            if ( explorerObjectInfo.EditingItems.IsEditingItem )
            {
                explorerObjectInfo.EditingItems.CommitEdit();
                return;
            }

            // The attached Open command runs first and receives the same info object, so it can
            // set Handled to stop the handler from running.
            if ( ( actualOpenCommand != null ) )
            {
                actualOpenCommand.Execute( explorerObjectInfo );
            }

            if ( explorerObjectInfo.Handled ) return;

            // Fallback route; the handler gets null as its second argument.
            if ( openCommandHandler != null )
            {
                openCommandHandler.Execute( explorerObjectInfo, null );
            }

        }


        /// <summary>
        /// Optional ICommand run by open() before OpenCommandHandler; null when not set.
        /// </summary>
        public static readonly DependencyProperty OpenProperty =
            DependencyProperty.RegisterAttached( "Open", typeof( ICommand ), typeof( ExplorerViewContextMenu ) );

        public static ICommand GetOpen( DependencyObject obj )
        {
            return (ICommand)obj.GetValue( OpenProperty );
        }

        //This is anti-pattern because violates property encapsulation but is required by Microsoft' WPF.
        public static void SetOpen( DependencyObject obj, ExplorviewOpenCommand value )
        {
            obj.SetValue( OpenProperty, value );
        }
        #endregion

        #region New Folder
        public static ICommand NewFolderCommand = new DelegateCommand( newFolder );

        /// <summary>
        /// Resolves the target like the clipboard commands and forwards to its NewFolderHandler,
        /// passing null as the second argument.
        /// </summary>
        static void newFolder( object parameter )
        {
            UIElement u = _uiElement ?? parameter as UIElement; //for FormsViews
            IExplorerCommandHandler cmdHandler = GetNewFolderHandler( u );
            IExplorerObjectInfo explorerObjectInfo = new ExplorerObjectInfo( u );

            if ( cmdHandler != null )
                cmdHandler.Execute( explorerObjectInfo , null);

        }

        #endregion

        #region Refresh Folder View Content

        public static ICommand RefreshFolderCommand = new DelegateCommand( refreshFolder );

        static void refreshFolder( object parameter )
        {
            UIElement sender = _uiElement ?? parameter as UIElement; //for FormsViews
            // Refresh is the only command that checks for a null target; it returns quietly when
            // no menu is open and the parameter is not a UIElement.
            if ( sender == null ) return;
            IExplorerCommandHandler cmdHandler = GetRefreshFolderHandler( sender );
            IExplorerObjectInfo explorerObjectInfo = new ExplorerObjectInfo( sender );

            if ( cmdHandler != null )
                cmdHandler.Execute( explorerObjectInfo , null );
        }
        #endregion

        #region  Contenxt Menu handlers
        /// <summary>
        /// Each attached property holds one handler per element. The commands read them from the
        /// resolved target, and the opening handler disables a menu item whose handler is missing.
        /// </summary>
        public static readonly DependencyProperty OpenCommandHandlerProperty =
                    DependencyProperty.RegisterAttached( "OpenCommandHandler", typeof( IExplorerCommandHandler ), typeof( ExplorerViewContextMenu ) );

        public static readonly DependencyProperty DeleteCommandHandlerProperty =
                    DependencyProperty.RegisterAttached( "DeleteCommandHandler", typeof( IExplorerCommandHandler ), typeof( ExplorerViewContextMenu ) );

        public static readonly DependencyProperty ClipboardHandlerProperty =
                DependencyProperty.RegisterAttached( "ClipboardHandler", typeof( IClipBoardHandler ), typeof( ExplorerViewContextMenu ) );

        public static readonly DependencyProperty NewFolderHandlerProperty =
                DependencyProperty.RegisterAttached( "NewFolderHandler", typeof( IExplorerCommandHandler ), typeof( ExplorerViewContextMenu ) );

        public static readonly DependencyProperty RefreshFolderHandlerProperty =
            DependencyProperty.RegisterAttached( "RefreshFolderHandlerProperty", typeof( IExplorerCommandHandler ), typeof( ExplorerViewContextMenu ) );


        /// <summary>
        /// These getters return null when nothing is set, because the properties have no default
        /// value, and each command treats null as nothing to do.
        /// </summary>
        public static IExplorerCommandHandler GetOpenCommandHandler( UIElement target )
        {
            return (IExplorerCommandHandler)target.GetValue( OpenCommandHandlerProperty );
        }

        public static void SetOpenCommandHandler( UIElement target, IExplorerCommandHandler value )
        {
            target.SetValue( OpenCommandHandlerProperty, value );
        }

        public static IExplorerCommandHandler GetDeleteCommandHandler( UIElement target )
        {
            return (IExplorerCommandHandler)target.GetValue( DeleteCommandHandlerProperty );
        }

        public static void SetDeleteCommandHandler( UIElement target, IExplorerCommandHandler value )
        {
            target.SetValue( DeleteCommandHandlerProperty, value );
        }

        public static IClipBoardHandler GetClipboardHandler( UIElement target )
        {
            return (IClipBoardHandler)target.GetValue( ClipboardHandlerProperty );
        }

        public static void SetClipboardHandler( UIElement target, IClipBoardHandler value )
        {
            target.SetValue( ClipboardHandlerProperty, value );
        }

        public static IExplorerCommandHandler GetNewFolderHandler( UIElement obj )
        {
            return (IExplorerCommandHandler)obj.GetValue( NewFolderHandlerProperty );
        }

        public static void SetNewFolderHandler( UIElement obj, IExplorerCommandHandler value )
        {
            obj.SetValue( NewFolderHandlerProperty, value );
        }

        public static IExplorerCommandHandler GetRefreshFolderHandler( UIElement obj )
        {
            return (IExplorerCommandHandler)obj.GetValue( RefreshFolderHandlerProperty );
        }

        public static void SetRefreshFolderHandler( UIElement obj, IExplorerCommandHandler value )
        {
            obj.SetValue( RefreshFolderHandlerProperty, value );
        }

        #endregion

        /// <summary>
        /// Setting a ContextMenu assigns it as the element's ContextMenu and hooks the menu events
        /// through AttachContextMenuChanged; setting null clears the menu.
        /// </summary>
        public static readonly DependencyProperty AttatchContextMenuProperty =
                DependencyProperty.RegisterAttached( "AttachContextMenu", typeof( ContextMenu ), typeof( ExplorerViewContextMenu ), new UIPropertyMetadata( null, AttachContextMenuChanged ) );


        public static ContextMenu GetAttachContextMenu( FrameworkElement target )
        {
            return (ContextMenu)target.GetValue( AttatchContextMenuProperty );
        }


        public static void SetAttachContextMenu( FrameworkElement target, ContextMenu value )
        {
            target.SetValue( AttatchContextMenuProperty, value );
        }

        private static void AttachContextMenuChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            // Only FrameworkElements have ContextMenu and the menu events, so other targets are
            // ignored.
            FrameworkElement fe = d as FrameworkElement;
            if ( fe == null )
                return;

            if ( e.NewValue != null )
            {
                fe.ContextMenu = (ContextMenu)e.NewValue;
                // Opening computes which items are enabled; closing clears _uiElement so later
                // direct invocations fall back to their parameter.
                fe.ContextMenuOpening += new ContextMenuEventHandler( AttachContextMenu_ContextMenuOpening );
                fe.ContextMenuClosing += new ContextMenuEventHandler( AttachContextMenu_ContextMenuClosing );
                //IsPreviewPushed is set to false when mouse is pushed directly on item but it is true when pushed status bar etc...
                fe.PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler( UIElement_PreviewMouseDown ); //This is trigered before ContextMenuOpening event
            }
            else
            {
                fe.ContextMenu = null;
                fe.ContextMenuOpening -= new ContextMenuEventHandler( AttachContextMenu_ContextMenuOpening );
                fe.MouseRightButtonDown -= new System.Windows.Input.MouseButtonEventHandler( UIElement_PreviewMouseDown );
            }
        }

        private static void AttachContextMenu_ContextMenuClosing( object sender, ContextMenuEventArgs e )
        {
            _uiElement = null;
        }

        /// <summary>
        /// The sender is the element the menu is attached to and is expected to be an ItemsControl,
        /// since its selection and DataContext drive the menu state.
        /// </summary>
        private static void AttachContextMenu_ContextMenuOpening( object sender, ContextMenuEventArgs e )
        {
            ItemsControl item = sender as ItemsControl;
            ExplorerWindowViewModel ewvm = item.DataContext as ExplorerWindowViewModel;

            // Stays true when no view model or current directory is known. Otherwise it is true
            // only for a path FileSystemWrapper accepts as a valid directory, and it gates New
            // folder, Delete and Paste below.
            bool canCreateFolder = true;
            if ( ewvm != null && ewvm.CurrentDirectory != null )
                canCreateFolder = FileSystemWrapper.IsValidDirectory( ewvm.CurrentDirectory.Path );

            // Recorded before any menu item can be clicked, so every command invoked from this
            // menu acts on this element.
            _uiElement = item;
            // Starts with every item enabled. After the empty-selection branch, every remaining
            // rule only disables items.
            setFolderViewMenuItemsIsEnabled( item, true );

            // Only DirInfo selections count; any other selected objects are ignored for both the
            // count and the type checks.
            var selectedItems = item.GetSelectedItems().OfType<DirInfo>().ToList();
            var selectedItemCount = selectedItems.ToList().Count();

            // No selected item/background context 
            if ( selectedItemCount == 0 )
            {
                /*
                 * Refresh folder, New folder(When current folder is valid), 
                 * Paste - When clipboard contains a file/folder and when current folder is valid.       
                */
                setFolderViewMenuItemsIsEnabled( item, false );

                setMenuItemEnabled( item, "lvRefreshFolder", true );

                setMenuItemEnabled( item, "lvNewFolder", true );

                if ( Clipboard.GetFileDropList().Count >= 0 )
                    setMenuItemEnabled( item, "lvPaste", true );


            }
            else // Contexe menu with selected item
            {
                // Pin stays enabled only when every selected item is a directory, disk drive or
                // network share. For example, selecting a folder and a file finds the file and
                // disables lvPin.
                if ( selectedItems.FirstOrDefault( d => d.DirType != DirObjectType.Directory
                                                  && d.DirType != DirObjectType.DiskDrive
                                                  && ( d.DirType != DirObjectType.NetworkShare ) ) != null )
                {
                    setMenuItemEnabled( item, "lvPin", false );
                }

                // For example, with three items selected, Rename, Paste, New folder and Refresh
                // are disabled, and Delete, Cut, Copy and Open remain subject to the checks below.
                if ( selectedItemCount > 1 )
                {
                    // Only Delete, Cut Copy and Send to Clipboard
                    // Remove [Rename, Paste, New folder, Refresh folder]
                    setMenuItemEnabled( item, "lvRename", false );
                    setMenuItemEnabled( item, "lvPaste", false );
                    setMenuItemEnabled( item, "lvNewFolder", false );
                    setMenuItemEnabled( item, "lvRefreshFolder", false );
                }

                // A single selected item that is neither a plain directory nor a file, or that
                // FileSystemWrapper reports as a special folder, blocks Rename, Delete, Cut and
                // Copy for the whole selection.
                if ( selectedItems.FirstOrDefault( d =>
                    (( ( d.DirType != DirObjectType.Directory ) && ( d.DirType != DirObjectType.File ) ) ||
                     FileSystemWrapper.IsSpecialFolder( d.Path )) ) != null )
                {
                    setMenuItemEnabled( item, "lvRename", false );
                    setMenuItemEnabled( item, "lvDelete", false );
                    setMenuItemEnabled( item, "lvCut", false );
                    setMenuItemEnabled( item, "lvCopy", false );
                }
            }
            // Handler checks come after the selection rules, so a missing handler disables its
            // item whatever is selected.
            if ( ( GetNewFolderHandler( item ) == null ) || !canCreateFolder )
                setMenuItemEnabled( item, "lvNewFolder", false );

            if ( GetRefreshFolderHandler( item ) == null )
                setMenuItemEnabled( item, "lvRefreshFolder", false );

            // Delete also needs the current folder to be valid.
            if ( ( GetDeleteCommandHandler( item ) == null ) || ( !canCreateFolder ) )
                setMenuItemEnabled( item, "lvDelete", false );

            if ( GetOpenCommandHandler( item ) == null )
                setMenuItemEnabled( item, "lvOpen", false );

            // This check decides Paste in both branches: it is disabled when the clipboard's file
            // drop list is empty or the current folder is not valid.
            if ( ( Clipboard.GetFileDropList().Count == 0 ) || ( !canCreateFolder ) )
                setMenuItemEnabled( item, "lvPaste", false );

            // Without a clipboard handler, none of the three clipboard items can work.
            if ( GetClipboardHandler( item ) == null )
            {
                setMenuItemEnabled( item, "lvCut", false );
                setMenuItemEnabled( item, "lvCopy", false );
                setMenuItemEnabled( item, "lvPaste", false );
            }

        }

        static void UIElement_PreviewMouseDown( object sender, MouseButtonEventArgs e )
        {
        }

        /// <summary>
        /// Visits only the top-level entries of the attached menu. Separators and other entries
        /// that are not MenuItems are skipped, and nested submenu items are not reached. Expects
        /// item.ContextMenu to be set, as AttachContextMenuChanged does.
        /// </summary>
        private static void setFolderViewMenuItemsIsEnabled( FrameworkElement item, bool isEnabled )
        {
            if ( item == null )
                return;

            foreach ( var menuItem in item.ContextMenu.Items )
            {
                MenuItem mnuItem = menuItem as MenuItem;
                if ( mnuItem != null )
                    mnuItem.IsEnabled = isEnabled;
            }
        }

        private static void setMenuItemEnabled( FrameworkElement item, string itemName, bool isEnabled )
        {
            if ( item == null )
                return;

            // Matches the first top-level MenuItem whose Name equals itemName using ordinal,
            // case-sensitive comparison. Unknown names are ignored, so a menu may omit any of
            // these items.
            MenuItem selItem = item.ContextMenu.Items.OfType<MenuItem>().FirstOrDefault( i => i.Name.Equals( itemName ) );
            if ( selItem != null )
                selItem.IsEnabled = isEnabled;
        }
    }
}
