/*
 * Drop target for the explorer's DirInfo views: DragOver chooses the effect and drop description
 * to show, and Drop carries out the file operation. Both first look for data formats registered in
 * the ExplorerWindowViewModel's RegisteredDropFormatsListeners, and those take precedence over
 * plain file drops. Otherwise DetermineDropEffect turns the modifier keys into a requested effect,
 * and ValidDateDragData checks that effect against the target and the dragged paths. The resulting
 * DropType selects open-with, link creation, or move/copy. The protected static helpers at the end
 * cover list unwrapping, container ancestry and type compatibility checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using MiteNor.ZALDERENForms.CustomControls.Explorer.DragDrop;
using MiteNor.ZALDERENForms.CustomControls.Explorer.IO;
using MiteNor.ZALDERENForms.CustomControls.Explorer.ViewModel;
using MiteNor.Utilities;
using ElbeNor.Properties;
using ElbeNor.Utils;
using ElbeNor.Utils.Extensions;
using Microsoft.VisualBasic.FileIO;
using IDataObject = System.Windows.IDataObject;

namespace MiteNor.ZALDERENForms.CustomControls.Explorer.Data
{
    /// <summary>
    /// Default logic for Drag/Drop support for <see cref="DirInfo"/>
    /// </summary>
    internal class DirInfoDropHandler : DragDrop.IDropTarget
    {
        /// <see cref="IDropTarget.DragEnter"/>
        public virtual void DragEnter(IDropInfo dropInfo)
        {
            return;
        }

        /// <see cref="IDropTarget.DragOver"/>
        public virtual void DragOver(IDropInfo dropInfo)
        {
            // Stops on data that has neither a registered custom format nor FileDrop paths.
            if (!CanAcceptData(dropInfo))
            {
                return;
            }

            // The effect starts from the modifier keys with an Insert adorner; a target whose
            // DirType is anything other than File switches to Highlight, marking the whole item as
            // the destination.
            dropInfo.Effects = DetermineDropEffect(dropInfo.KeyStates);
            dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;

            var targetItem = dropInfo.TargetItem as DirInfo;
            if (targetItem != null && targetItem.DirType != DirObjectType.File)
            {
                dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
            }

            var data = dropInfo.Data as IDataObject;
            //Custom DropTarget
            var targetObject = dropInfo.VisualTarget as FrameworkElement;
            if (targetObject != null)
            {
                //If Data has a format handled by one of the DropFormatsListeners then return
                var viewModel = targetObject.DataContext as ExplorerWindowViewModel;

                // A drop on empty list space has no target item; falling back to the current
                // directory makes the validation below measure against the folder being shown.
                if (targetItem == null && viewModel != null)
                {
                    //Used for drop event on ListView control to set CurrentDirectory to dropInfo.TargetItem
                    targetItem = viewModel.CurrentDirectory;
                }

                // When a registered listener's format is present, the key-based effect is kept and
                // file validation and the description are skipped, because that listener will
                // handle the drop.
                if (viewModel?.RegisteredDropFormatsListeners != null && 
                    viewModel.RegisteredDropFormatsListeners.Keys.Any(key => data != null && data.GetDataPresent(key)))
                {
                    return;
                }
            }

            if (data == null)
            {
                return;
            }

            // ValidDateDragData also returns, through targetPath, the folder the description
            // should name; this is the target's parent when the target is a file.
            var paths = (string[])data.GetData(DataFormats.FileDrop);
            string targetPath;
            var dropType = ValidDateDragData(targetItem, paths, dropInfo.Effects, out targetPath);
            switch (dropType)
            {
                case DropType.Invalid:
                    dropInfo.Effects = DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link;
                    break;
                case DropType.Copy:
                    dropInfo.Effects = DragDropEffects.Copy;
                    break;
                default:
                    // Other DropType values are cast to DragDropEffects by numeric value, so the
                    // displayed effect relies on the two enums sharing numbers.
                    dropInfo.Effects = (DragDropEffects)dropType;
                    break;
            }

            // Drop descriptions, the text shown under the drag image, are set only on Vista or
            // later.
            if (Tools.IsWinVistaOrHigher)
            {
                //Set DropDescription.
                string action = DragDropHelper.GetDragDropEffectsMessage(dropType);
                string destName = FileSystemWrapper.GetName(targetPath);
                // Hovering an item over its own container blanks the action text.
                if (dropInfo.DragInfo != null && dropInfo.DragInfo.VisualSourceItem == dropInfo.VisualTargetItem)
                {
                    action = string.Empty;
                }

                if (!string.IsNullOrWhiteSpace(action))
                {
                    // %1 is the placeholder that destName fills, so the text reads as the action
                    // followed by the destination folder's name.
                    action = $"{action} %1";
                }

                var imageType = (DropImageType)dropType;
                // Open is drawn with the Copy image; every other type is cast to DropImageType by
                // value.
                if (dropType == DropType.Open)
                {
                    imageType = DropImageType.Copy;
                }

                data.SetDropDescription(imageType, action, destName);
            }
        }

        /// <see cref="IDropTarget.Drop" />
        public virtual void Drop(IDropInfo dropInfo)
        {
            if (dropInfo.DragInfo != null && Equals(dropInfo.DragInfo.VisualSourceItem, dropInfo.VisualTargetItem))
            {
                return;
            }

            var data = dropInfo.Data as IDataObject;
            if (data == null)
            {
                return;
            }

            var paths = (string[])data.GetData(DataFormats.FileDrop);
            //Custom DropTarget
            var targetObject = dropInfo.VisualTarget as FrameworkElement;
            if (targetObject == null)
            {
                return;
            }

            var viewModel = targetObject.DataContext as ExplorerWindowViewModel;

            var targetItem = dropInfo.TargetItem as DirInfo;
            // A drop onto a file other than an .exe goes to the current directory.
            if (targetItem == null || (targetItem.DirType == DirObjectType.File &&
                string.Compare(targetItem.Ext, ".exe", StringComparison.CurrentCultureIgnoreCase) != 0))
            {
                targetItem = viewModel.CurrentDirectory;
            }

            // The effect is recomputed from the keys held at release, so validation starts from
            // the requested effect rather than any value assigned during DragOver.
            dropInfo.Effects = DetermineDropEffect(dropInfo.KeyStates);
            if (viewModel?.RegisteredDropFormatsListeners != null)
            {
                var customFormat =
                    viewModel.RegisteredDropFormatsListeners.Keys.Where(key => data.GetDataPresent(key));
                // Only the first registered format found in the data is dispatched, in the
                // dictionary's key order; the method returns after one listener runs.
                foreach (var format in customFormat)
                {
                    viewModel.RegisteredDropFormatsListeners[format].Execute(dropInfo);
                    return;
                }
            }

            string targetPath;
            var dropType = ValidDateDragData(targetItem, paths, dropInfo.Effects, out targetPath);
            switch (dropType)
            {
                    case DropType.Invalid:
                    case DropType.None:
                        return;
                    
                    case DropType.Open:
                        FileSystemWrapper.OpenWith(targetItem.Path, paths);
                        break;
                    case DropType.Link:
                        foreach (var path in paths)
                        {
                            FileSystemWrapper.CreateLinkIn(targetPath, path);
                        }
                        break;
                    case DropType.Copy:
                    case DropType.Move:
                    case DropType.CopyAsAdmin:
                    default:
                        // Copy, Move, CopyAsAdmin and any other type become the effect by value;
                        // the move flag is true only when that effect equals Move exactly.
                        dropInfo.Effects = (DragDropEffects)dropType;
                        FileSystemWrapper.MoveCopyFiles(targetPath, paths, dropInfo.Effects == DragDropEffects.Move, false);
                        break;
            }
        }

        private static DropType ValidDateDragData(IDirInfo target, IList<string> paths, DragDropEffects currentEffect, out string targetPath)
        {
            // The cast keeps the numeric value of the requested effect, which is the result unless
            // a rule below overrides it.
            var effect = (DropType)currentEffect;
            targetPath = string.Empty;
            if (target == null || paths.IsNullOrEmpty())
            {
                return DropType.Invalid;
            }

            targetPath = target.Path;
            // An .exe target means open-with, judged by the first dragged path only: dropping the
            // exe onto itself is Invalid, and anything else is Open.
            if (string.Compare(target.Ext, ".exe", StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                //If target is *.exe file then open file with...
                if (!paths[0].Equals(target.Path, StringComparison.CurrentCultureIgnoreCase))
                {
                    return DropType.Open;
                }

                return DropType.Invalid;
            }

            // A target with a non-blank extension is treated as a file, so the drop goes into its
            // Parent and targetPath reports that folder.
            if (!string.IsNullOrWhiteSpace(target.Ext))
            {
                targetPath = target.Parent;
            }

            // The Resources.My_Computer_String pseudo-folder can be neither the destination nor a
            // source.
            string myComputer = Resources.My_Computer_String;
            if (targetPath.Equals(myComputer))
            {
                return DropType.Invalid;
            }

            foreach (var path in paths)
            {
                //If a path is moved into its own folder then return Invalid for DragDropEffects.Move
                if (path.Equals(myComputer))
                {
                    return DropType.Invalid;
                }

                // This rejects dropping a path onto itself or into one of its descendants.
                // Dragging C:\Data onto C:\Data\Sub matches the prefix "C:\Data\"; the appended
                // separator keeps C:\Database from matching. TrimEnd first avoids a doubled
                // separator for paths that already end in one.
                if (targetPath.Equals(path, StringComparison.CurrentCultureIgnoreCase) ||
                    targetPath.StartsWith(path.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.CurrentCultureIgnoreCase))
                {
                    return DropType.Invalid;
                }

                // Path.GetPathRoot("D:\") is "D:\", so dragging a whole drive returns Link at
                // once, whatever keys are held, and later paths are not checked.
                var parentPath = Path.GetPathRoot(path);
                if (parentPath.Equals(path))
                {
                    return DropType.Link;
                }

                parentPath = FileSystem.GetParentPath(path);
                // Moving C:\A\f.txt onto C:\A finds the parent "C:\A" equal to targetPath and
                // marks the result Invalid. The loop goes on, so a later root or ancestor path can
                // still return early.
                if (currentEffect == DragDropEffects.Move && string.Compare(targetPath, parentPath, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    effect = DropType.Invalid;
                }
            }
            
            return effect;
        }

        private static DragDropEffects DetermineDropEffect(DragDropKeyStates keyStates)
        {
            // The switch matches exact key combinations. Ctrl or Ctrl+left button gives Copy, and
            // Alt or Alt+left button gives Link. Anything else, such as Ctrl+Shift or a
            // right-button drag, stays Move.
            var defaultDropEffect = DragDropEffects.Move;
            switch (keyStates)
            {
                case DragDropKeyStates.ControlKey:
                case DragDropKeyStates.LeftMouseButton | DragDropKeyStates.ControlKey:
                    defaultDropEffect = DragDropEffects.Copy;
                    break;
                case DragDropKeyStates.AltKey:
                case DragDropKeyStates.LeftMouseButton | DragDropKeyStates.AltKey:
                    defaultDropEffect = DragDropEffects.Link;
                    break;
            }

            return defaultDropEffect;
        }

        /// <summary>
        /// Determine whether given <see cref="DropInfo"/> <paramref name="dropInfo"/> contains valid data
        /// can be proceed for this instance. Before <see cref="DragDrop.IDropTarget.Drop"/>, this method should be called
        /// </summary>
        /// <param name="dropInfo">Instance of <see cref="DropInfo"/></param>
        /// <returns>True if the data can be accepted</returns>
        protected static bool CanAcceptData(IDropInfo dropInfo)
        {
            var data = dropInfo.Data as IDataObject;
            if (data == null)
            {
                return false;
            }

            //Custom DropTarget
            var acceptCustomDataFormat = false;
            // Custom formats are looked up only when the visual target's DataContext is an
            // ExplorerWindowViewModel; otherwise FileDrop alone decides.
            var targetObject = (dropInfo.VisualTarget as FrameworkElement)?.DataContext as ExplorerWindowViewModel;
            if (targetObject?.RegisteredDropFormatsListeners != null)
            {
                //Prepare Data
                acceptCustomDataFormat = targetObject.RegisteredDropFormatsListeners.Keys.Any(key => data.GetDataPresent(key));
            }

            if (!acceptCustomDataFormat)
            {
                acceptCustomDataFormat = data.GetDataPresent(DataFormats.FileDrop);
            }

            return acceptCustomDataFormat;
        }

        /// <summary>
        /// Get list from <see cref="IEnumerable"/>
        /// </summary>
        /// <param name="enumerable">Instance of <see cref="IEnumerable"/></param>
        /// <returns>.</returns>
        protected static IList GetList(IEnumerable enumerable)
        {
            var view = enumerable as ICollectionView;
            // A collection view is unwrapped to its SourceCollection, so inserts and removals act
            // on the underlying list; either branch yields null when no IList is found.
            return view != null ? view.SourceCollection as IList : enumerable as IList;
        }

        /// <summary>
        /// Determine whether <paramref name="targetItem"/> is child or grandchild of other item of given 
        /// <paramref name="sourceItem"/> of target
        /// </summary>
        /// <param name="targetItem"></param>
        /// <param name="sourceItem"></param>
        /// <returns>Determine whether control is grandchild</returns>
        protected static bool IsChildOf(UIElement targetItem, UIElement sourceItem)
        {
            // Walks up the chain of ItemsControls that own each container, for example a
            // TreeViewItem's parent TreeViewItem and then the TreeView, and returns true once
            // sourceItem appears.
            for (var item = ItemsControl.ItemsControlFromItemContainer(targetItem); item != null; item = ItemsControl.ItemsControlFromItemContainer(item))
            {
                if (Equals(item, sourceItem))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Extract data in <paramref name="data" />
        /// </summary>
        /// <param name="data">Instance of <see cref="object"/></param>
        /// <returns>Instance of <see cref="IEnumerable"/></returns>
        protected static IEnumerable ExtractData(object data)
        {
            var ie = data as IEnumerable;
            // A string is an IEnumerable of chars, so it is excluded and wrapped as a single item
            // like any other non-collection.
            return ie != null && !(data is string) ? ie : Enumerable.Repeat(data, 1);
        }

        /// <summary>
        /// Determine whether <paramref name="target"/> and <paramref name="data"/> are compatible
        /// </summary>
        /// <param name="target">Drop target</param>
        /// <param name="data">Drag Data</param>
        /// <returns>If is compatible then return true</returns>
        protected static bool TestCompatibleTypes(IEnumerable target, object data)
        {
            //Get enumerable type of target collection.
            var interfaceFilter = new TypeFilter((t, o) =>
                t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            // Collects T from each IEnumerable<T> the target implements; for example, an
            // ObservableCollection<DirInfo> yields DirInfo.
            var enumerableInterfaceTypes = target.GetType().FindInterfaces(interfaceFilter, null).Select(i => i.GetGenericArguments().Single());
            var array = enumerableInterfaceTypes as Type[] ?? enumerableInterfaceTypes.ToArray();
            // A generic target fits when the dragged items' common base class is assignable to one
            // of those Ts; a non-generic target accepts any data, provided it is an IList.
            if (array.Any())
            {
                //Determine whether the target collection can accept the drag data.
                var dataType = TypeUtilities.GetCommonBaseClass(ExtractData(data));
                return array.Any(t => t.IsAssignableFrom(dataType));
            }

            //Target collection is not generic, so accept data.
            return target is IList;
        }
    }
}
