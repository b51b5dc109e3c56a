/*
 * On first use of Profile, builds a UserProfile singleton in a new temporary program folder
 * holding four definition files copied from the test binaries' folder. A PermissionsManager over
 * an admin subfolder adds a user with an empty password. That user is then set on the profile
 * together with a file helper, local settings and the admin path. Lazy runs this once per process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MiraTix.Manager;
using SolreRio;

namespace MiraTix.Tests.Manager
{
    /// <summary>
    /// The process-wide user profile that the manager's classes read: a program folder holding the
    /// shipped definition files and a user of a temporary admin folder.
    /// </summary>
    public static class ManagerSetup
    {
        private static readonly Lazy<UserProfile> _profile = new Lazy<UserProfile>(Create);
        public static UserProfile Profile { get { return _profile.Value; } }
        /// <summary>
        /// Set only inside Create, so it stays null until Profile has been read.
        /// </summary>
        public static string AppFolder { get; private set; }

        private static UserProfile Create()
        {
            AppFolder = new TempFolder().Path;
            foreach (string file in new[] { "FormDefinitions.fdef", "FormMapping.lcs", "FieldAssociations.flda", "LocalSettings.xml" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(AppFolder, file));
            string admin = Path.Combine(AppFolder, "AdminDictionaries");
            var permissions = new PermissionsManager(admin, "PC", "tester");
            int id = permissions.AddUser("tester", "", new List<string>(), new List<Permission>());
            var profile = UserProfile.SetSingletonInstance(permissions.GetUser(id), AppFolder, "PC");
            profile.FileUtils = new global::TorvoVan.FileFunctions("PC", "tester");
            profile.LocalSettings = new SettingsManager(AppFolder, profile.FileUtils);
            profile.AdminPath = admin;
            return profile;
        }
    }
}
