/*
 * Owns the permission and user stores, kept as two files in one folder, and loads both at
 * construction. The users file is rewritten whenever a user is added, changed, deleted or
 * upgraded. Permission edits reach disk only through an explicit SavePermissions call. Both files
 * begin with a one-line text header. The permissions body goes through FileEncryption, while the
 * users body is saved as plain XML and decrypted on load only when it does not start with "<?xml".
 * Login, logoff and permission checks are forwarded to Users and Permissions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using TorvoVan;
using EldeZa;

namespace SolreRio
{
	public class PermissionsManager
	{
		#region Members

		public const string PERMISSIONS_FILENAME = "Permissions.xml";
		public const string USERS_FILENAME = "Users.xml";

		private string m_PermissionsFolder;
		/// <summary>
		/// Each Load call replaces m_Permissions and m_Users wholesale, so references handed out
		/// earlier through GetAllUsers or AvailablePermissions keep pointing at the old objects.
		/// </summary>
		private Permissions m_Permissions;
		private Users m_Users;
		/// <summary>
		/// Built from the machine name and username given to the constructor, and passed on to
		/// Users at login and logoff.
		/// </summary>
		private FileFunctions m_FileFunctions;
		
		#endregion Memebers
		#region Constructor
		/// <summary>
		/// Constructor - skal have en folder hvor de kan gemme deres egne interne settings filer i,
		/// dvs. foldernavn til users' settings.
		/// </summary>
		/// <param name="permissionsFolder">Which directory has all the permission files in.</param>
		public PermissionsManager(string permissionsFolder, string machineName, string machineUsername)
		{
			// Null, empty or whitespace folders are rejected, because every file path and per-user
			// settings path is built under this folder.
			if (string.IsNullOrWhiteSpace(permissionsFolder))
				throw new Exception("You must specify a permission folder when creating a PermissionsManager Object");

			m_FileFunctions = new FileFunctions(machineName, machineUsername);

			m_PermissionsFolder = permissionsFolder;
			// Order matters here: the folder must be stored first because both loaders build their
			// paths from it, and UpdateOldUsers needs m_Users to be loaded.
			LoadPermissions();
			LoadUsers();

			// Users read from older files may lack an ID or a settings path; when UpdateOldUsers
			// fills any of these in, the file is saved so the change persists.
			if (m_Users.UpdateOldUsers(permissionsFolder))
			{
				SaveUsers();
			}
		}
		
		#endregion Constructor

		/// <summary>
		/// Users.LoginUser returns a placeholder with an empty username instead of null for a wrong
		/// name or password, so the username test decides the result; on failure the out parameter
		/// still receives that placeholder.
		/// </summary>
		public bool LoginUser(string pUsername, string pPassword, out User pUser)
		{
			bool gLoginGranted = false;
			pUser = m_Users.LoginUser(pUsername, pPassword, m_FileFunctions);

			if (pUser != null && !string.IsNullOrWhiteSpace(pUser.Username))
			{
				gLoginGranted = true;
			}

			return gLoginGranted;
		}

		/// <summary>
		/// An ID that matches no user is ignored.
		/// </summary>
		public void LogoffUser(int pUserID)
		{
			m_Users.LogoffUser(pUserID, m_FileFunctions);
		}

		/// <summary>
		/// Effective permissions are recomputed on every call. Groups named in the user's
		/// associations are merged, and a permission stays allowed only if every such group allows
		/// it. The user's extra permissions then override by name, and a permission found nowhere
		/// counts as denied.
		/// </summary>
		public bool HasPermission(User pUser, Permission pPermission)
		{
			return m_Permissions.HasPermission(pUser, pPermission);
		}

		/// <summary>
		/// A missing file is not an error: an empty Permissions object is used instead, which also
		/// makes FirstInstantiation true.
		/// </summary>
		public void LoadPermissions()
		{
			string gPermissionsFilePath = Utils.CombinePath(m_PermissionsFolder, PERMISSIONS_FILENAME);

			if (!File.Exists(gPermissionsFilePath))
			{
				m_Permissions = new Permissions();
				return;
			}

			try
			{
				byte[] _bFile = null;

				using (System.IO.FileStream _FileStream = new System.IO.FileStream(gPermissionsFilePath, System.IO.FileMode.Open))
				{
					_bFile = new Byte[_FileStream.Length];
					_FileStream.Read(_bFile, 0, _bFile.Length);
					_FileStream.Close();
				}

				// The decrypted string is turned back into bytes through ISO-8859-1, one byte per
				// char, and those bytes are decoded as UTF-8; for example the chars Ã and ¦ become
				// bytes C3 A6, which decode to æ.
				string gXMLString = FileEncryption.DecryptZALDERENFile(_bFile);
				// The XML was saved as UTF-8 bytes.
				gXMLString = Encoding.UTF8.GetString(Encoding.GetEncoding("ISO8859-1").GetBytes(gXMLString));

				using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
				{
					System.IO.StreamWriter writer = new System.IO.StreamWriter(stream);
					writer.Write(gXMLString);
					writer.Flush();

					// The stream is rewound because the writer left the position at the end, and
					// reading from there would give Deserialize no XML.
					stream.Position = 0;

					// If Deserialize throws, m_Permissions is left as this empty object and the
					// exception propagates to the caller.
					m_Permissions = new Permissions();
					XmlSerializer deserializer = new XmlSerializer(typeof(Permissions));
					TextReader textReader = new StreamReader(stream);
					m_Permissions = (Permissions)deserializer.Deserialize(textReader);
					stream.Close();
					textReader.Close();
					writer.Close();
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Serializes to memory, encrypts the bytes, then recreates the file with a header line
		/// followed by the encrypted body; FileMode.Create truncates any existing file.
		/// </summary>
		public void SavePermissions()
		{
			string gadlFile = Utils.CombinePath(m_PermissionsFolder, PERMISSIONS_FILENAME);

			try
			{
				using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
				{
					XmlSerializer serialiser = new XmlSerializer(typeof(Permissions));
					TextWriter textWriter = new StreamWriter(stream);
					serialiser.Serialize(textWriter, m_Permissions);

					stream.Position = 0;
					BinaryReader b = new BinaryReader(stream);
					byte[] binData = new byte[stream.Length];
					b.Read(binData, 0, binData.Length);

					// Lav krypteringen
					binData = FileEncryption.Encrypt(binData);

					// Lav ZALDEREN filhovedet om, så det er i sin nye version.

					FileStream myFileStream = new FileStream(gadlFile, FileMode.Create);
					// The header is ISO-8859-1 text ending in CRLF and is written unencrypted
					// ahead of the body.
					byte[] _bTempArr = Encoding.GetEncoding("ISO8859-1").GetBytes("ZALDEREN Current Permissions File\r\n");
					myFileStream.Write(_bTempArr, 0, _bTempArr.Length);
					myFileStream.Flush();

					// Gem filens indhold efter hovedet
					myFileStream.Write(binData, 0, binData.Length);
					myFileStream.Flush();
					myFileStream.Close();

					b.Close();
					textWriter.Close();
					stream.Close();
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
			}
		}

		/// <summary>
		/// When the file is missing, an empty Users object is used, just as LoadPermissions does
		/// for its file.
		/// </summary>
		public void LoadUsers()
		{
			string gUserFilePath = Utils.CombinePath(m_PermissionsFolder, USERS_FILENAME);

			if (!File.Exists(gUserFilePath))
			{
				m_Users = new Users();
				return;
			}

			try
			{
				byte[] _bFile = null;

				using (System.IO.FileStream _FileStream = new System.IO.FileStream(gUserFilePath, System.IO.FileMode.Open))
				{
					_bFile = new Byte[_FileStream.Length];
					_FileStream.Read(_bFile, 0, _bFile.Length);
					_FileStream.Close();
				}

				// ISO-8859-1 maps every byte to one char and back unchanged, so the raw bytes
				// survive the trip through a string for header stripping and decryption.
				Encoding gEncoding = Encoding.GetEncoding("ISO8859-1");
				String gUserString = gEncoding.GetString(_bFile, 0, _bFile.Length);

				// Cuts everything up to and including the first CRLF, which is the header line.
				// Without a CRLF, IndexOf returns -1 and Remove(0, 1) drops only the first
				// character.
				gUserString = gUserString.Remove(0, gUserString.IndexOf("\r\n") + 2);

				// A body that starts with "<?xml" (case-insensitive) is used as is, and any other
				// body is decrypted first.
				if (!gUserString.StartsWith("<?xml", StringComparison.CurrentCultureIgnoreCase))
				{
					gUserString = FileEncryption.Decrypt(gEncoding.GetBytes(gUserString));
				}
				// The XML was saved as UTF-8 bytes.
				gUserString = Encoding.UTF8.GetString(gEncoding.GetBytes(gUserString));

				using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
				{
					using (TextWriter textWriter = new StreamWriter(stream))
					{
						textWriter.Write(gUserString);
						textWriter.Flush();

						stream.Position = 0;

						// If Deserialize throws, m_Users stays as this empty object and the
						// exception propagates.
						m_Users = new Users();
						XmlSerializer deserializer = new XmlSerializer(typeof(Users));
						using (TextReader textReader = new StreamReader(stream))
						{
							m_Users = (Users)deserializer.Deserialize(textReader);
							textReader.Close();
						}

						textWriter.Close();
					}

					stream.Close();
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Unlike SavePermissions, the body is written without encryption; serializing straight to
		/// a Stream produces UTF-8 bytes.
		/// </summary>
		public void SaveUsers()
		{
			string gadlFile = Utils.CombinePath(m_PermissionsFolder, USERS_FILENAME);

			try
			{
				byte[] binData = null;
				using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
				{
					XmlSerializer serializer = new XmlSerializer(typeof(Users));
					serializer.Serialize(stream, m_Users);
					stream.Position = 0;

					binData = new byte[stream.Length];
					stream.Read(binData, 0, binData.Length);
				}
				
				using (FileStream myFileStream = new FileStream(gadlFile, FileMode.Create))
				{
					// This header mirrors the permissions file header, and LoadUsers removes it by
					// cutting at the first CRLF.
					byte[] _bTempArr = Encoding.GetEncoding("ISO8859-1").GetBytes("ZALDEREN Current Users File\r\n");
					myFileStream.Write(_bTempArr, 0, _bTempArr.Length);
					myFileStream.Flush();

					// Gem filens indhold efter hovedet
					myFileStream.Write(binData, 0, binData.Length);
					myFileStream.Flush();
					myFileStream.Close();
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Returns the whole Permissions object, groups included; setting it replaces what
		/// HasPermission and SavePermissions use.
		/// </summary>
		public Permissions AvailablePermissions 
		{
			get 
			{
				return m_Permissions;
			}
			set
			{
				m_Permissions = value;
			}
		}

		/// <summary>
		/// Creates a user in the system, and appropriate environment (handle within local class)
		/// </summary>
		/// <param name="user">The user to create.</param>
		/// <returns>Returns the ID for the created user.</returns>
		public int AddUser(User user)
		{
			// The passed user's UserID, settings path and auto-created flag are not used; the
			// overload below assigns a new ID and path, with isAutoCreated set to false.
			return AddUser(user.Username, user.Password, user.GroupAssociations, user.ExtraPermissions, false);
		}

		/// <summary>
		/// The lists are stored by reference. A duplicate username is accepted, and FindUser and
		/// login then match whichever user comes first in the list.
		/// </summary>
		public int AddUser(string userName, string password, List<string> groupAssociations, List<Permission> extraPermissions, bool isAutoCreated = false)
		{
			int gUserID = -1;

			try
			{
				User user = new User();
				user.Username = userName;
				user.Password = password;
				user.GroupAssociations = groupAssociations;
				user.ExtraPermissions = extraPermissions;
				// The ID is the highest existing ID plus one: with IDs 0, 3 and 5 present the new
				// user gets 6, and an empty list gives 0.
				user.UserID = m_Users.GetNextUserID();
				// GenerateUserSettingsPath also creates the folder on disk, before the user is
				// stored.
				user.UserSettingsPath = m_Users.GenerateUserSettingsPath(m_PermissionsFolder, user.UserID);
				user.IsAutoCreated = isAutoCreated;

				m_Users.CurrentUsers.Add(user);
				SaveUsers();

				gUserID = user.UserID;
			}
			catch (Exception ex)
			{
				throw ex;
			}

			return gUserID;
		}

		/// <summary>
		///    Her opdaterer man som navnet siger brugeren, ved at overskrev dennes pågældende udfyldte felter
		/// </summary>
		public bool UpdateUser(User pUpdatedUser)
		{
			// The ID is taken from the passed user; its settings path and auto-created flag are
			// not applied.
			return UpdateUser(pUpdatedUser.UserID, pUpdatedUser.Username, pUpdatedUser.Password, pUpdatedUser.GroupAssociations, pUpdatedUser.ExtraPermissions);
		}

		public bool UpdateUser(int pUserID, User pUpdatedUser)
		{
			return UpdateUser(pUserID, pUpdatedUser.Username, pUpdatedUser.Password, pUpdatedUser.GroupAssociations, pUpdatedUser.ExtraPermissions);
		}

		/// <summary>
		/// Overwrites all four fields on the stored instance, nulls included, and then saves. When
		/// no user has the ID, it returns false without saving.
		/// </summary>
		public bool UpdateUser(int pUserID, string pUsername, string pPassword, List<string> pGroupAssociations, List<Permission> pExtraPermissions)
		{
			bool gUpdatingSucceded = false;

			try
			{
				User _UserToBeUpdated = this.GetUser(pUserID);
				if (_UserToBeUpdated != null)
				{
					_UserToBeUpdated.Username = pUsername;
					_UserToBeUpdated.Password = pPassword;
					_UserToBeUpdated.GroupAssociations = pGroupAssociations;
					_UserToBeUpdated.ExtraPermissions = pExtraPermissions;

					SaveUsers();
					gUpdatingSucceded = true;
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}

			return gUpdatingSucceded;
		}

		/// <summary>
		/// Removes the first user with the ID and saves; the break right after RemoveAt is required
		/// because changing the list invalidates the foreach enumerator. The user's settings folder
		/// stays on disk, and nothing is saved when no user matches.
		/// </summary>
		public void DeleteUser(int pUserID)
		{
			int _RemoveIndex = -1;
			foreach (User _tempUser in m_Users.CurrentUsers)
			{
				_RemoveIndex++;
				if (_tempUser.UserID == pUserID)
				{
					m_Users.CurrentUsers.RemoveAt(_RemoveIndex);
					SaveUsers();
					break;
				}
			}
		}

		public User GetUser(int userID)
		{
			// Returns null when no user has the ID.
			return m_Users.CurrentUsers.FirstOrDefault(u => u.UserID == userID);
		}

		/// <summary>
		/// Matches names case-insensitively under the current culture and returns -1 when no user
		/// is found.
		/// </summary>
		public int FindUser(string userName)
		{
			int userID = -1;
			User user = m_Users.CurrentUsers.FirstOrDefault(u => u.Username.Equals(userName, StringComparison.CurrentCultureIgnoreCase));
			if (user != null)
				userID = user.UserID;

			return userID;
		}

		public List<User> GetAllUsers()
		{
			// Returns the live list, so caller changes alter the manager's state but reach disk
			// only on the next save.
			return m_Users.CurrentUsers;
		}

		/// <summary>
		/// True when either store is empty, for example on a first run when neither file exists and
		/// both loaders fall back to empty objects.
		/// </summary>
		public bool FirstInstantiation
		{
			get
			{
				bool firstInstantiation = false;

				// Hvis der ikke findes nogen brugere eller rettigheder i systemet, må denne applikation være den
				// allerførste instans der er lavet på siden.
				if (m_Users.CurrentUsers.Count == 0 || m_Permissions.AvailablePermissions.Count == 0)
				{
					firstInstantiation = true;
				}

				return firstInstantiation;
			}
		}

		/// <summary>
		/// Rebuilds every path from the current folder, creating any missing directories, and then
		/// saves once.
		/// </summary>
		public void ResetAllUsersSettingsPath()
		{
			foreach(User u in this.m_Users.CurrentUsers)
			{
				u.UserSettingsPath = this.m_Users.GenerateUserSettingsPath(m_PermissionsFolder, u.UserID);
			}

			this.SaveUsers();
		}
	}
}
