/*
 * Drop target for the favourites list of PinnedItems. It accepts items dragged within the list in
 * the DragDrop data format, or external FileDrop paths that are all directories. Drop reorders
 * items dragged within the same visual, and wraps other dropped paths in new PinnedItems. It then
 * inserts them at the drop index and saves the whole list to the user settings path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using MiteNor.ZALDERENForms.CustomControls.Explorer.DragDrop;
using MiteNor.ZALDERENForms.CustomControls.Explorer.IO;
using ElbeNor.Utils;
using ElbeNor.Utils.Extensions;
using IDataObject = System.Windows.IDataObject;
using DataFormats = System.Windows.DataFormats;
using DropImageType = System.Windows.DropImageType;
using MiraTix.Manager;
using SolreRio;

namespace MiteNor.ZALDERENForms.CustomControls.Explorer.Data
{
    public class PinnedItemDropHandler : IDropTarget
    {
        public void DragEnter(IDropInfo dropInfo)
        {
            return;
        }

        public void DragOver(IDropInfo dropInfo)
        {
            if (!CanAcceptData(dropInfo))
            {
                return;
            }

            // External drops show Link with a "Pin to Favourites" description; a drag inside the
            // same visual is a reorder and shows Move.
            dropInfo.Effects = System.Windows.DragDropEffects.Link;

            if (dropInfo.DragInfo != null && dropInfo.DragInfo.VisualSource == dropInfo.VisualTarget)
            {
                dropInfo.Effects = System.Windows.DragDropEffects.Move;
            }
            else if(Tools.IsWinVistaOrHigher)
            {
                //Set DropDescription.
                (dropInfo.Data as IDataObject).SetDropDescription(dropInfo.Effects, "Pin to %1", "Favourites");
            }

            dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
        }

        public void Drop(IDropInfo dropInfo)
        {
            var insertIndex = dropInfo.InsertIndex;
            var destinationList = GetList(dropInfo.TargetCollection);
            var dataObject = dropInfo.Data as IDataObject;
            object data = null;
            // External drops carry a string array of paths; drags from the list itself carry items
            // under the DragDrop format name.
            if (dataObject.GetDataPresent(DataFormats.FileDrop))
            {
                //External source data format
                data = dataObject.GetData(DataFormats.FileDrop);
            }
            else
            {
                //Access by DragDrop attached property
                data = dataObject.GetData(DragDrop.DragDrop.DataFormat.Name);
            }

            var enumerable = ExtractData(data);
            if (dropInfo.DragInfo != null && dropInfo.DragInfo.VisualSource == dropInfo.VisualTarget)
            {
                //The sourceList is the target list
                var sourceList = GetList(dropInfo.DragInfo.SourceCollection);
                foreach (var o in enumerable)
                {
                    // Example: moving the first of [a, b, c] to insertIndex 2 removes index 0,
                    // which is below 2. insertIndex therefore drops to 1, and the insert below
                    // yields [b, a, c], the position before c as seen before the removal.
                    var index = sourceList.IndexOf(o);
                    if (index != -1)
                    {
                        //Remove the item from the source list
                        sourceList.RemoveAt(index);
                        //Check if there are changes in the index etc.
                        if (sourceList == destinationList && index < insertIndex)
                        {
                            --insertIndex;
                        }
                    }
                }
            }

            foreach (var o in enumerable)
            {
                var pinnedItem = o as PinnedItem;
                if (pinnedItem == null)
                {
                    // Anything that is not already a PinnedItem, such as a path string, is wrapped
                    // using its ToString text.
                    pinnedItem = new PinnedItem(o.ToString(), true);
                }

                // Items the list already Contains are skipped; incrementing insertIndex keeps
                // several dropped items in their dragged order.
                if (!destinationList.Contains(pinnedItem))
                {
                    //Insert the data and save it in the destination list
                    destinationList.Insert(insertIndex++, pinnedItem);
                } 
            }

            // The cast requires destinationList to be an IList<PinnedItem>; the full list is
            // written after every drop.
            PinnedItem.SaveFavouriteItems((IList<PinnedItem>)destinationList, UserProfile.SingletonInstance.UserSettingsPath);
        }

        protected static bool CanAcceptData(IDropInfo dropInfo)
        {
            var dataObject = dropInfo.Data as IDataObject;
            if (dataObject == null)
            {
                return false;
            }

            // The internal format is accepted without further checks.
            if(dataObject.GetDataPresent(DragDrop.DragDrop.DataFormat.Name))
            {
                return true;
            }

            var data = dataObject.GetData(DataFormats.FileDrop) as string[];
            if (data.IsNullOrEmpty())
            {
                return false;
            }

            // A single non-directory path refuses the whole drop and, on Vista or later, shows a
            // "Can not Pin to Favourites" description.
            if (data.FirstOrDefault(s => !FileSystemWrapper.IsDirectory(s)) != null)
            {
                if (Tools.IsWinVistaOrHigher)
                {
                    //Set DropDescription.
                    (dropInfo.Data as IDataObject).SetDropDescription(DropImageType.None, "Can not Pin to %1", "Favourites");
                }

                return false;
            }

            return true;
        }

        protected static IEnumerable ExtractData(object data)
        {
            return data is IEnumerable && !(data is string) ? (IEnumerable)data : Enumerable.Repeat(data, 1);
        }

        protected static IList GetList(IEnumerable enumerable)
        {
            if (enumerable is ICollectionView)
            {
                // A collection view is unwrapped to its SourceCollection so inserts reach the
                // underlying list.
                return ((ICollectionView)enumerable).SourceCollection as IList;
            }

            return enumerable as IList;
        }
    }
}
