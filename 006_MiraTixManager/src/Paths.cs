using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using System.Security;
using System;
using System.Linq;
using System.Security.Principal;

namespace MiraTix.Manager
{
  public static class Paths
  {
    private static string _company = string.Empty;
    private static string _product = string.Empty;

    /// <summary>
    /// Changing the name rebuilds SharedDirectory, which may create the folder and change its
    /// permissions. Setting the same value does nothing.
    /// </summary>
    public static string CompanyName
    {
      get { return _company; }
      set 
      {
        if (_company == value) return;
        _company = value;
        UpdateDirectories();
      }
    }

    public static string ProductName
    {
      get { return _product; }
      set 
      {
        if (_product == value) return;
        _product = value;
        UpdateDirectories();
      }
    }

    private static string FindExecutionDirectory()
    {
      string assemblyLocation = Assembly.GetExecutingAssembly().Location;
      if (string.IsNullOrWhiteSpace(assemblyLocation))
      {
        return string.Empty;
      }

      FileInfo thisAssembly = new FileInfo(assemblyLocation);
      return thisAssembly.DirectoryName;
    }

    /// <summary>
    /// Builds CommonApplicationData\CompanyName\ProductName. Empty names collapse into the parent
    /// path. Permissions are set only when this call creates the folder; a folder that already
    /// exists keeps its permissions.
    /// </summary>
    private static string setSharedDirectory()
    {
      string sharedDataFolder = Path.Combine(Environment.GetFolderPath(
                                                    Environment.SpecialFolder.CommonApplicationData),
                                                    CompanyName,
                                                    ProductName
                                              );
      if (string.IsNullOrWhiteSpace(sharedDataFolder))
      {
        return sharedDataFolder;
      }

      if (!Directory.Exists(sharedDataFolder))
      {
        Directory.CreateDirectory(sharedDataFolder);
        SetAllowAccessRuleOnDirectory(sharedDataFolder);
      }

      return sharedDataFolder;
    }

    private static void UpdateDirectories()
    {
      SharedDirectory = setSharedDirectory();
    }

    /// <summary>
    /// Sets both names before a single rebuild. Using the two property setters in turn would create
    /// a folder for the intermediate name pair.
    /// </summary>
    public static void SetDirectories(string companyName, string productName)
    {
      _company = companyName;
      _product = productName;
      UpdateDirectories();
    }

    /// <summary>
    /// Gives the built-in Users group Modify rights on subfolders and files. An existing allow rule
    /// that already covers Modify skips the write, which would otherwise need administrator rights.
    /// </summary>
    public static bool SetAllowAccessRuleOnDirectory(string directory)
    {
      // Assign Modify rights to the users group on the shared directory
      // so that the user can change the some of the files.
      DirectoryInfo dInfo = new DirectoryInfo(directory);
      if (!dInfo.Exists)
        dInfo.Create();

      DirectorySecurity dSecurity;
      try
      {
        dSecurity = dInfo.GetAccessControl();
      }
      catch (PlatformNotSupportedException)
      {
        // No access control lists on this platform: the folder keeps the file system's rights.
        return false;
      }
      SecurityIdentifier identity = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
      var rights = FileSystemRights.Modify;


      FileSystemAccessRule fsar = new FileSystemAccessRule(
          identity,
          rights,
          InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
          PropagationFlags.InheritOnly,
          AccessControlType.Allow);

      if (DoesUserHaveAccessRights(identity, dSecurity, fsar.FileSystemRights))
        return true;

      dSecurity.AddAccessRule(fsar);

      try
      {
        dInfo.SetAccessControl(dSecurity);
      }
      catch (UnauthorizedAccessException e)
      {
        throw new UnauthorizedAccessException(String.Format("Please restart MiraTix with 'Run As Administrator': \n\nCould not assign modify permission to the Users group on the MiraTix Folder ({0}).", directory), e);
      }

      return true;
    }

    /// <summary>
    /// Checks a directory to see if the user has a specific right
    /// </summary>
    /// <param name="identity">User to check permissions</param>
    /// <param name="directorySecurity">the directory the user is trying to access</param>
    /// <param name="rights">rights the user is trying for</param>
    private static bool DoesUserHaveAccessRights(IdentityReference identity, DirectorySecurity directorySecurity, FileSystemRights rights)
    {
      // Inherited rules count too. Only rules that are not Deny and include every requested right
      // are accepted. Deny rules are not weighed against them.
      return directorySecurity
            .GetAccessRules(true, true, typeof(SecurityIdentifier))
            .Cast<FileSystemAccessRule>()
            .Where(fsRule => fsRule.IdentityReference.Value == identity.Value)
            .Where(fsRule => fsRule.AccessControlType != AccessControlType.Deny)
            .Any(fsRule => (fsRule.FileSystemRights & rights) == rights);
    }

    /// <summary>
    /// Returns the location where the MiraTix.exe file is located.
    /// </summary>
    public static string ExecutionDirectory { get; } = FindExecutionDirectory();

    /// <summary>
    /// In Windows 7 and 10 the location for shared files is located at
    /// ProgramData when files can be read and written to.
    /// This location is where the database and other files are stored.
    /// </summary>
    public static string SharedDirectory { get; private set; } = string.Empty;
  }
}
