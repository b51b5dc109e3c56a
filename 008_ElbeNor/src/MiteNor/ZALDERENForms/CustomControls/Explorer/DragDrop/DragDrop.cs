using System.Collections;
using System.Windows;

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
