/*
 * XML-serialized collection of users, with the rules for assigning IDs and settings folders, for
 * upgrading records that lack them, and for marking users logged in or out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace SolreRio
{
	[XmlRoot("Users")]
	public class Users
	{
		#region Constructor
		public Users()
		{
			m_CurrentUsers = new List<User>();
		}
		#endregion Constructor
		#region Members

		private const string USER_SETTINGS_FOLDER_PREFIX = "User";

		private List<User> m_CurrentUsers;

		#endregion Members

		#region Properties

		[XmlElement("CurrentUsers")]
		public List<User> CurrentUsers
		{
			get
			{
				return this.m_CurrentUsers;
			}
			set
			{
				this.m_CurrentUsers = value;
			}
		}

		#endregion Properties
		#region Public Methods

		/// <summary>
		/// Returns the highest existing ID plus one; entries at -1 never raise the maximum, so an
		/// empty list gives 0.
		/// </summary>
		public int GetNextUserID()
		{
			int nextUserID = -1;

			foreach (User user in this.m_CurrentUsers)
			{
				if (user.UserID > nextUserID)
				{
					nextUserID = user.UserID;
				}
			}

			nextUserID++;

			return nextUserID;
		}

		/// <summary>
		/// Builds the folder path plus "User" and the ID, for example User7 for ID 7, and creates
		/// the directory when it is missing.
		/// </summary>
		public string GenerateUserSettingsPath(string pPermissionsFolder, int pUserID)
		{
			string gUserSettingsPath = Utils.CombinePath(pPermissionsFolder, USER_SETTINGS_FOLDER_PREFIX + pUserID.ToString());
			// Hvis folderen ikke findes fra før af (pga. at det er på nye værdier der sættes) skal den oprettes og sættes her.
			if (!System.IO.Directory.Exists(gUserSettingsPath))
			{
				System.IO.Directory.CreateDirectory(gUserSettingsPath);
			}

			return gUserSettingsPath;
		}

		/// <summary>
		/// Assigning IDs inside the loop works because GetNextUserID rescans the list, which
		/// already holds each newly set ID; two unassigned users after ID 4 get 5 and 6. The ID is
		/// fixed before the path because the path embeds it.
		/// </summary>
		public bool UpdateOldUsers(string permissionFolder)
		{
			bool resaveUsers = false;

			foreach (User user in m_CurrentUsers)
			{
				if (user.UserID == -1)
				{
					user.UserID = GetNextUserID();
					resaveUsers = true;
				}

				if (string.IsNullOrWhiteSpace(user.UserSettingsPath))
				{
					user.UserSettingsPath = GenerateUserSettingsPath(permissionFolder, user.UserID);
					resaveUsers = true;
				}
			}

			return resaveUsers;
		}

		/// <summary>
		/// The name is matched case-insensitively and the password ordinally, with null treated as
		/// empty. On failure it returns a new User with an empty Username rather than null.
		/// </summary>
		public User LoginUser(string userName, string pPassword, TorvoVan.FileFunctions fileFunctions)
		{
			User loggingInUser = new User();
			loggingInUser.Username = string.Empty;

			User user = m_CurrentUsers.FirstOrDefault(u => u.Username.Equals(userName, StringComparison.CurrentCultureIgnoreCase));

			if (user == null || !string.Equals(user.Password ?? string.Empty, pPassword ?? string.Empty, StringComparison.Ordinal))
			{
				return loggingInUser;
			}

			user.LoggedIn = true;

			return user;
		}

		public void LogoffUser(int userID, TorvoVan.FileFunctions fileFunctions)
		{
			User user = m_CurrentUsers.FirstOrDefault(u => u.UserID == userID);

			if (user == null)
			{
				return;
			}

			user.LoggedIn = false;
		}

		#endregion Public Methods
	}
}
