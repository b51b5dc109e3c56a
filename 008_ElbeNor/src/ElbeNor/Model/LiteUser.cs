using SolreRio;

namespace ElbeNor.Model
{
    /// <summary>
    /// A user as the settings list edits it: new, being edited or saved, and whether it may be
    /// removed.
    /// </summary>
    public class LiteUser : User
    {
        public enum UserEditMode { None, New, Edit }

        public LiteUser()
        {
            CanDelete = true;
        }

        public LiteUser(User user) : this()
        {
            Username = user.Username;
            Password = user.Password;
            UserID = user.UserID;
            GroupAssociations = user.GroupAssociations;
            ExtraPermissions = user.ExtraPermissions;
            UserSettingsPath = user.UserSettingsPath;
            ZALDERENSyncAlias = user.ZALDERENSyncAlias;
            IsAutoCreated = user.IsAutoCreated;
        }

        public UserEditMode Mode { get; set; }
        public bool CanDelete { get; set; }
    }
}
