/*
 * Keeps track of the directory currently shown and switches between directories. SetDirectory
 * stops monitoring on the old directory and cancels its loading first. It then loads and monitors
 * the new directory, and only then records it as current.
 */
namespace MiteNor.ZALDERENForms.CustomControls.Explorer
{
   public class DirectoryManager
   {

      public DirectoryManager()
      {
      }

      public DirInfo CurrentDirectory { get; private set; }

      public void SetDirectory(DirInfo directoryInfo)
      {
         if (CurrentDirectory != null)
         {
            CurrentDirectory.StopDirectoryMonitor();
            CurrentDirectory.CancelLoading();
         }

         if (directoryInfo != null)
         {
            // A directory that is already loading keeps its running load instead of being cleared
            // and reloaded.
            if (!directoryInfo.IsLoading)
            {
               directoryInfo.ClearChildren();
               directoryInfo.LoadChildren();
            }
            directoryInfo.SetChildrenSelectedToFalse();

            directoryInfo.StartDirectoryMonitor();
         }

         // Passing null is allowed. It shuts down the old directory and leaves no current
         // directory.
         CurrentDirectory = directoryInfo;
      }

      /// <summary>
      /// Returns false when there is no current directory. Returns true when the current directory
      /// is a Computer, Network, RemotePC or NetworkShare type, or when its path matches the new
      /// directory's Parent.
      /// </summary>
      private bool isCurrentDirRootFolderOrParent(DirInfo newDirectoryInfo)
      {
         if (CurrentDirectory == null)
            return false;

         if (
             CurrentDirectory.DirType == DirObjectType.Computer
             || CurrentDirectory.DirType == DirObjectType.Network
             || CurrentDirectory.DirType == DirObjectType.RemotePC
             || CurrentDirectory.DirType == DirObjectType.NetworkShare)
            return true;

         // A null Path becomes an empty string so the call cannot throw. The comparison ignores
         // case and uses the current culture.
         return (CurrentDirectory.Path ?? string.Empty).Equals(newDirectoryInfo.Parent, System.StringComparison.CurrentCultureIgnoreCase);


      }
   }
}
