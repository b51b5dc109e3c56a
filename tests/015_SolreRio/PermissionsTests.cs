/*
 * Checks PermissionsManager's user and group storage by making a new manager over the same folder
 * after changes, so assertions read what is on disk. The first test covers adding, finding
 * regardless of case, logging in, renaming and deleting users, with non-ASCII names and passwords.
 * The second saves a group with two allowed permissions and shows a user's extra permission
 * denying one of them, while a user with no group gets neither.
 */
using System.Collections.Generic;
using SolreRio;
using Xunit;

namespace MiraTix.Tests.SolreRio
{
    public class PermissionsTests
    {
        [Fact]
        public void UsersAreAddedFoundUpdatedDeletedAndLogIn()
        {
            using (var dir = new TempFolder())
            {
                var manager = new PermissionsManager(dir.Path, "PC", "me");
                // True for a folder that holds no saved data yet.
                Assert.True(manager.FirstInstantiation);
                int id = manager.AddUser("Zoë Müller", "pässword", new List<string> { "Admins" }, new List<Permission>());
                manager.AddUser("bob", "pw", new List<string>(), new List<Permission>());

                // Reloaded without a save call, so the lookups below show that AddUser already
                // stored both users.
                manager = new PermissionsManager(dir.Path, "PC", "me");
                // Looked up in lower case and still found, so the match ignores case, including
                // for ë and ü.
                Assert.Equal(id, manager.FindUser("zoë müller"));
                Assert.True(manager.LoginUser("Zoë Müller", "pässword", out User user));
                Assert.Equal(id, user.UserID);
                Assert.False(manager.LoginUser("Zoë Müller", "wrong", out _));
                Assert.False(manager.LoginUser("nobody", "pässword", out _));

                // No save call follows, yet the reload below logs in with the new name and
                // password.
                Assert.True(manager.UpdateUser(id, "Zoe", "new", user.GroupAssociations, user.ExtraPermissions));
                manager = new PermissionsManager(dir.Path, "PC", "me");
                Assert.True(manager.LoginUser("Zoe", "new", out _));

                // Delete is followed by SaveUsers before reloading, and afterwards only the
                // deleted user is gone.
                manager.DeleteUser(id);
                manager.SaveUsers();
                manager = new PermissionsManager(dir.Path, "PC", "me");
                // -1 is what FindUser returns for a name it does not know.
                Assert.Equal(-1, manager.FindUser("Zoe"));
                Assert.NotEqual(-1, manager.FindUser("bob"));
            }
        }

        [Fact]
        public void GroupPermissionsAreSavedAndExtraPermissionsOverrideThem()
        {
            using (var dir = new TempFolder())
            {
                var manager = new PermissionsManager(dir.Path, "PC", "me");
                var permissions = new Permissions();
                permissions.AvailablePermissions.Add(new Permission("Edit Users"));
                permissions.AvailablePermissions.Add(new Permission("Delete Forms"));
                var group = new Group { Name = "Administratörer" };
                group.Permissions.Add(new Permission("Edit Users") { Allowed = true });
                group.Permissions.Add(new Permission("Delete Forms") { Allowed = true });
                permissions.Groups.Add(group);
                manager.AvailablePermissions = permissions;
                manager.SavePermissions();

                manager = new PermissionsManager(dir.Path, "PC", "me");
                // The extra Delete Forms set to not allowed overrides the group's allowed one,
                // while Edit Users still comes from the group.
                var admin = new User { Username = "a", GroupAssociations = new List<string> { "Administratörer" }, ExtraPermissions = new List<Permission> { new Permission("Delete Forms") { Allowed = false } } };
                var plain = new User { Username = "b", GroupAssociations = new List<string>(), ExtraPermissions = new List<Permission>() };
                Assert.True(manager.HasPermission(admin, new Permission("Edit Users")));
                Assert.False(manager.HasPermission(admin, new Permission("Delete Forms")));
                Assert.False(manager.HasPermission(plain, new Permission("Edit Users")));
            }
        }
    }
}
