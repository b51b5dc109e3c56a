/*
 * Serializable user account holding a name, a password, group names, per-user permission
 * overrides, an ID and a settings folder. LoggedIn exists only at runtime and is excluded from
 * XML. Clone deep-copies both lists. FlagLogin and FlagLogoff keep a small text log inside the
 * settings folder.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

namespace SolreRio
{
	[XmlRoot("User")]
	public class User: ICloneable
	{
		#region Constructor
		/// <summary>
		/// The defaults are empty strings, empty lists and UserID -1, the value that
		/// Users.UpdateOldUsers treats as unassigned.
		/// </summary>
		public User()
		{
			m_Username = string.Empty;
			m_Password = string.Empty;
			m_GroupAssociations = new List<string>();
			m_ExtraPermissions = new List<Permission>();
			m_UserID = -1;
			m_UserSettingsPath = string.Empty;
		}
		#endregion Constructor

		#region Members
		/// <summary>
		/// It starts with a backslash because it is appended directly to UserSettingsPath by string
		/// concatenation rather than combined as a path.
		/// </summary>
		private const string USER_LOGIN_FLAG_FILE = @"\UserLoggedIn.ulog";
		
		private string m_Username;
		private string m_Password;
		private List<string> m_GroupAssociations;
		private List<Permission> m_ExtraPermissions;
		private string m_UserSettingsPath;
		private int m_UserID;

		private bool m_LoggedIn;
		#endregion Members

		#region Properties
		[XmlAttribute("Username")]
		public string Username
		{
			get
			{
				return this.m_Username;
			}
			set
			{
				this.m_Username = value;
			}
		}

		[XmlAttribute("Password")]
		public string Password
		{
			get
			{
				return this.m_Password;
			}
			set
			{
				this.m_Password = value;
			}
		}

		[XmlAttribute("IsAutoCreated")]
		public bool IsAutoCreated { get; set; }

		[XmlAttribute("ZALDERENSyncAlias")]
		public String ZALDERENSyncAlias { get; set; }

		[XmlElement("GroupAssociations")]
		public List<string> GroupAssociations
		{
			get
			{
				return this.m_GroupAssociations;
			}
			set
			{
				this.m_GroupAssociations = value;
			}
		}

		[XmlElement("ExtraPermissions")]
		public List<Permission> ExtraPermissions
		{
			get
			{
				return this.m_ExtraPermissions;
			}
			set
			{
				this.m_ExtraPermissions = value;
			}
		}

		[XmlElement("UserSettingsPath")]
		public string UserSettingsPath
		{
			get
			{
				return this.m_UserSettingsPath;
			}
			set
			{
				this.m_UserSettingsPath = value;
			}
		}

		[XmlElement("UserID")]
		public int UserID
		{
			get
			{
				return this.m_UserID;
			}
			set
			{
				this.m_UserID = value;
			}
		}

		[XmlIgnore]
		public bool LoggedIn
		{
			get
			{
				return this.m_LoggedIn;
			}
			set
			{
				this.m_LoggedIn = value;
			}
		}

		#endregion Properties

		#region ICloneable

		/// <summary>
		/// LoggedIn is not copied, so a clone starts logged out.
		/// </summary>
		public object Clone()
		{
			User cloneUser = new User();

			cloneUser.Username = this.m_Username;
			cloneUser.Password = this.m_Password;
			cloneUser.UserID = this.m_UserID;
			cloneUser.UserSettingsPath = this.m_UserSettingsPath;
			cloneUser.IsAutoCreated = this.IsAutoCreated;
			cloneUser.ZALDERENSyncAlias = this.ZALDERENSyncAlias;

			foreach (Permission permission in this.m_ExtraPermissions)
			{
				cloneUser.ExtraPermissions.Add((Permission)permission.Clone());
			}

			foreach (string groupname in this.m_GroupAssociations)
			{
				cloneUser.GroupAssociations.Add((string)groupname.Clone());
			}

			return cloneUser;
		}

		#endregion

        public void FlagLogin(TorvoVan.FileFunctions pFileFunctions)
		{ 

			// With append set to false, each login overwrites the file and starts it afresh.
			using (TextWriter writer = new StreamWriter(this.m_UserSettingsPath + USER_LOGIN_FLAG_FILE, false))
			{
				writer.WriteLine(String.Format("LoginTime={0}", DateTime.Now));
				writer.Flush();
				writer.Close();
			}
		}

		public void FlagLogoff(TorvoVan.FileFunctions pFileFunctions)
		{
			// With append set to true, the logoff line follows the login line, so the file holds
			// the latest session.
			using (TextWriter writer = new StreamWriter(this.m_UserSettingsPath + USER_LOGIN_FLAG_FILE, true))
			{
				writer.WriteLine(String.Format("LogoffTime={0}", DateTime.Now));
				writer.Flush();
				writer.Close();
			}
		}

        #region overridden methods
        public override string ToString()
        {
            return this.m_Username;
        }
        #endregion

	}
}
