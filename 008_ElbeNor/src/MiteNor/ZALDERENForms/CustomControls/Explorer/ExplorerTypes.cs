using System.Collections;
using System.ComponentModel;
using System.Windows;

namespace MiteNor.ZALDERENForms.CustomControls.Explorer
{
    /// <summary>
    /// The kind of an explorer node. MyComputer is the zero value: a root whose kind is not set is
    /// My Computer. NAT marks the placeholder child shown before a node's children are loaded.
    /// </summary>
    public enum DirObjectType
    {
        MyComputer = 0,
        Computer,
        Network,
        RemotePC,
        NetworkShare,
        DiskDrive,
        Directory,
        File,
        NAT
    }

    /// <summary>
    /// What a command of the explorer acts on: the control, its target and selected items.
    /// </summary>
    public interface IExplorerObjectInfo
    {
        FrameworkElement Visual { get; }
        object TargetItem { get; }
        IEnumerable SelectedItems { get; }
        IEditableCollectionView EditingItems { get; }
        bool Handled { get; set; }
    }

    /// <summary>
    /// Carries out one of the explorer's commands (open, delete, new folder, refresh).
    /// </summary>
    public interface IExplorerCommandHandler
    {
        void Execute(IExplorerObjectInfo objectInfo, object parameter);
    }
}
