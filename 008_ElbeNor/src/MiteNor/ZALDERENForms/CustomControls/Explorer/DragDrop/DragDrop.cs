using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MiteNor.ZALDERENForms.CustomControls.Explorer.DragDrop
{
    /// <summary>What is being dragged and from where.</summary>
    public interface IDragInfo
    {
        object Data { get; }
        UIElement VisualSource { get; }
        UIElement VisualSourceItem { get; }
        IEnumerable SourceCollection { get; }
    }

    /// <summary>Where a drag is over and what a drop there does.</summary>
    public interface IDropInfo
    {
        object Data { get; }
        IDragInfo DragInfo { get; }
        UIElement VisualTarget { get; }
        UIElement VisualTargetItem { get; }
        object TargetItem { get; }
        IEnumerable TargetCollection { get; }
        int InsertIndex { get; }
        DragDropKeyStates KeyStates { get; }
        DragDropEffects Effects { get; set; }
        System.Type DropTargetAdorner { get; set; }
    }

    /// <summary>Handles drags over and drops onto a control.</summary>
    public interface IDropTarget
    {
        void DragEnter(IDropInfo dropInfo);
        void DragOver(IDropInfo dropInfo);
        void Drop(IDropInfo dropInfo);
    }

    /// <summary>How a drop target shows where the items go: between items, or on one.</summary>
    public static class DropTargetAdorners
    {
        public static readonly System.Type Insert = typeof(InsertAdorner);
        public static readonly System.Type Highlight = typeof(HighlightAdorner);

        public class InsertAdorner { }
        public class HighlightAdorner { }
    }

    /// <summary>What dropping files does; the first values are those of DragDropEffects.</summary>
    public enum DropType
    {
        None = DragDropEffects.None,
        Copy = DragDropEffects.Copy,
        Move = DragDropEffects.Move,
        Link = DragDropEffects.Link,
        Open = 0x100,
        CopyAsAdmin = 0x200,
        Invalid = -1
    }

    public static class DragDrop
    {
        /// <summary>The data format the explorer's own drags carry.</summary>
        public static readonly DataFormat DataFormat = DataFormats.GetDataFormat("MiteNor.ZALDERENForms.Explorer.DragDrop");

        /// <summary>
        /// Lets the items control take drops: WPF's DragEnter, DragOver and Drop on it reach the handler
        /// with what lies under the pointer, and the effects that the handler sets go back to the drag.
        /// </summary>
        public static void SetDropHandler(ItemsControl target, IDropTarget handler)
        {
            target.AllowDrop = true;
            target.DragEnter += (s, e) => Hand(target, e, handler.DragEnter);
            target.DragOver += (s, e) => Hand(target, e, handler.DragOver);
            target.Drop += (s, e) => Hand(target, e, handler.Drop);
        }

        private static void Hand(ItemsControl target, DragEventArgs e, System.Action<IDropInfo> handle)
        {
            var dropInfo = new DropInfo(target, e);
            handle(dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }
    }

    /// <summary>A drop from outside the explorer's own drags (so with no drag information) onto an items control.</summary>
    internal class DropInfo : IDropInfo
    {
        public DropInfo(ItemsControl target, DragEventArgs e)
        {
            Data = e.Data;
            KeyStates = e.KeyStates;
            Effects = DragDropEffects.None;
            VisualTarget = target;
            // The item container under the pointer, at whatever depth of a tree.
            var element = e.OriginalSource as DependencyObject;
            while (element is Visual && element != target && ItemsControl.ItemsControlFromItemContainer(element) == null)
            {
                element = VisualTreeHelper.GetParent(element);
            }
            var owner = element == null ? null : ItemsControl.ItemsControlFromItemContainer(element);
            VisualTargetItem = owner == null ? null : element as UIElement;
            TargetItem = owner?.ItemContainerGenerator.ItemFromContainer(element);
            TargetCollection = owner?.ItemsSource ?? target.ItemsSource;
            InsertIndex = owner?.ItemContainerGenerator.IndexFromContainer(element) ?? target.Items.Count;
        }

        public object Data { get; }
        public IDragInfo DragInfo => null;
        public UIElement VisualTarget { get; }
        public UIElement VisualTargetItem { get; }
        public object TargetItem { get; }
        public IEnumerable TargetCollection { get; }
        public int InsertIndex { get; }
        public DragDropKeyStates KeyStates { get; }
        public DragDropEffects Effects { get; set; }
        public System.Type DropTargetAdorner { get; set; }
    }

    public static class DragDropHelper
    {
        /// <summary>The words a drop description shows for a drop, before the target's name.</summary>
        public static string GetDragDropEffectsMessage(DropType dropType)
        {
            switch (dropType)
            {
                case DropType.Copy: return "Copy to %1";
                case DropType.Move: return "Move to %1";
                case DropType.Link: return "Create link in %1";
                case DropType.Open: return "Open with %1";
                case DropType.CopyAsAdmin: return "Copy to %1 as administrator";
                default: return string.Empty;
            }
        }
    }
}

namespace System.Windows
{
    /// <summary>The image a drop description shows.</summary>
    public enum DropImageType
    {
        Invalid = -1,
        None = 0,
        Copy = DragDropEffects.Copy,
        Move = DragDropEffects.Move,
        Link = DragDropEffects.Link,
        Label = 6,
        Warning = 7,
        NoImage = 8
    }

    /// <summary>
    /// Drop descriptions on a drag's data: the message with %1 replaced by the insert, and its image.
    /// </summary>
    public static class DropDescriptionExtensions
    {
        public const string DropDescriptionFormat = "DropDescription";

        public static void SetDropDescription(this IDataObject dataObject, DropImageType type, string message, string insert)
        {
            dataObject?.SetData(DropDescriptionFormat, new object[] { type, (message ?? string.Empty).Replace("%1", insert ?? string.Empty) });
        }

        public static void SetDropDescription(this IDataObject dataObject, DragDropEffects effects, string message, string insert)
        {
            dataObject.SetDropDescription((DropImageType)effects, message, insert);
        }
    }
}
