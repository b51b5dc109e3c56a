using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.IO;
using System.Text;
using System.Reflection;
using System.Linq;

using TorvoVan;
using ElneVo;
using ZenriTo;
using SolreRio;
using EldeZa;
using MiraTix.Common;

namespace MiraTix.Manager
	{
	public class MonitorFolder
		{
		#region Class Constructors
		/// <summary>
		/// Default Monitor Folder constructor -
		/// </summary>
		public MonitorFolder()
			{
			// A parameterless constructor is needed by XmlSerializer. The empty path and
			// top-level-only flag stand until deserialization sets the attributes.
			m_FolderPath = String.Empty;
			m_AllDirectories = false;
			}
		/// <summary>
		/// Monitor Folder constructor - folder path is set, with all directories in path being monitored
		/// </summary>
		/// <param name="pFolderPath">Path of folder to monitor</param>
		public MonitorFolder( string pFolderPath )
			{
			m_FolderPath = pFolderPath;
			// Unlike the parameterless constructor, this one monitors subdirectories too.
			m_AllDirectories = true;
			}
		/// <summary>
		/// Monitor folder constructor - folder path is set, allDirectories flag indicates whether all directories
		/// in path are monitored, or just the top level of that directory.
		/// </summary>
		/// <param name="pFolderPath">Path of folder to monitor</param>
		/// <param name="pAllDirectories"></param>
		public MonitorFolder( string pFolderPath, Boolean pAllDirectories )
			{
			m_FolderPath = pFolderPath;
			m_AllDirectories = pAllDirectories;
			}
		/// <summary>
		/// Monitor folder destructor
		/// </summary>
		~MonitorFolder()
			{
			}
		#endregion Class Constructors
		#region Class Properties
		/// <summary>
		/// The folder path to the monitor folder
		/// </summary>
		[XmlAttribute( "FolderPath" )]
		public string FolderPath
			{
			get
				{
				return m_FolderPath;
				}
			set
				{
				m_FolderPath = value;
				}
			}
		/// <summary>
		/// Indicates whether all directories in the folder path should be monitored, or just the top level.
		/// </summary>
		[XmlAttribute( "AllDirectories" )]
		public bool AllDirectories
			{
			get
				{
				return m_AllDirectories;
				}
			set
				{
				m_AllDirectories = value;
				}
			}
		#endregion Class Properties
		#region Class Methods
		/// <summary>
		/// Returns the folder path of the monitor folder
		/// </summary>
		/// <returns></returns>
		public override string ToString()
			{
			return m_FolderPath;
			}
		#endregion Class Methods
		#region Class Variables
		/// <summary>
		/// Folder path of the monitor folder
		/// </summary>
		string m_FolderPath;
		/// <summary>
		/// Flag indicating whether all directories within the folder path should be monitored, or just the top level.
		/// </summary>
		bool m_AllDirectories;
		#endregion Class Variables
		}

	public class SettingsManager
		{

        public const string FORM_LATEST_VERSION_SUFFIX = " @Latest";

        public const string LOCAL_SETTINGS_FILE = "LocalSettings.xml";
        public const string SETTINGS_FILE = "Settings.xml";
        public const string FORMDEFINITION_FILE = "FormDefinitions.fdef";
        public const string LICENSEDEFINITION_FILE = "FormMapping.lcs";
        public const string FIELDASSOCIATIONS_FILE = "FieldAssociations.flda";

		#region Class Constructors

		public SettingsManager(string pAppPath, FileFunctions pFileFunctions)
			{
			m_AppPath = pAppPath;
			m_FormDefinitions = null;
			m_LicenseDefinitions = null;
			m_FileFunctions = pFileFunctions;
			m_FieldAssociations = null;
			// Load runs here, so a missing or corrupt definitions file surfaces as an exception
			// from the constructor.
			Load();
			}

		~SettingsManager() {}
		#endregion

		#region Public Methods

		/// <summary>
		/// Loads only what is still null, so calling again after a failure retries the remaining
		/// files without rereading those already loaded. An exception from any file stops the files
		/// after it from loading.
		/// </summary>
		public void Load()
			{
			if(m_LocalSettings == null)
				LoadLocalSettingsFile();
			if(m_FormDefinitions == null)
				LoadFormDefinitionsFile();
			if (m_LicenseDefinitions == null)
				LoadLicenseDefinitionsFile();
			if (m_FieldAssociations == null)
				LoadFieldAssociationsFile();
			}


		public void UpdateDepreciatedSettings(PermissionsManager pPermManager, string pAppStartupPath)
			{
			// Returns null when Settings.xml does not exist, and then nothing is migrated. The
			// shared settings file is read only here, never by Load.
			Settings aSettings = LoadSettingsFile();
			if (aSettings != null && !aSettings.Depreciated)
				{
				//Create the new LocalSettings
				m_LocalSettings = new LocalSettings();
				m_LocalSettings.LocalInspectionsFolder = aSettings.LocalInspectionsFolder;
				m_LocalSettings.LocalTemplatesFolder = aSettings.LocalTemplatesFolder;
				// The last username is not carried over from the shared settings.
				m_LocalSettings.LastUsername = String.Empty;

				// Local settings are saved before any user file, so the folders are kept even if a
				// user file fails.
				Save();

				//Create the new User Settings files
				foreach (User aUser in pPermManager.GetAllUsers())
					{
					// Each call makes the profile for this user the singleton before its settings
					// are copied and saved.
					UserProfile aProfile = UserProfile.SetSingletonInstance(aUser, pAppStartupPath, System.Environment.MachineName);
					aProfile.CurrentUserSettings.ActionRequestDateSettings = aSettings.ActionRequestDateSettings;
					aProfile.CurrentUserSettings.DefaultZALDERENFormsFolder = aSettings.DefaultZALDERENFormsFolder;
					aProfile.CurrentUserSettings.DictionarySettings = aSettings.DictionarySettings;
					aProfile.CurrentUserSettings.DisplaySettings = aSettings.DisplaySettings;
					aProfile.CurrentUserSettings.FormFilePaths = aSettings.FormFilePaths;
					aProfile.CurrentUserSettings.LibrarySettings = aSettings.LibrarySettings;
					aProfile.CurrentUserSettings.MobileDeviceSettings = aSettings.MobileDeviceSettings; 
					aProfile.SaveUserSettingsFile();
					}

				// The flag is set and saved only after the local settings and every user file have
				// been written. If any of those throws, the whole migration runs again on the next
				// call.
				aSettings.Depreciated = true;
				SaveSettingsFile(aSettings);
				}
			}

		private Settings LoadSettingsFile()
			{
			Settings aSettings = null;

			if (File.Exists(m_AppPath + "\\" + SETTINGS_FILE))
				{
				try
					{
					Encoding aEncoding = System.Text.Encoding.GetEncoding("ISO8859-1");

					m_FileFunctions.LockFile(m_AppPath + "\\" + SETTINGS_FILE);
					StreamReader aSR = new StreamReader(m_AppPath + "\\" + SETTINGS_FILE, aEncoding);
					// The first line is the plain header written by SaveSettingsFile, so it is
					// skipped before the body is examined.
					aSR.ReadLine();
					string aEncrypted = aSR.ReadToEnd();
					aSR.Close();
                    // A body that already starts with an XML declaration is decoded from its UTF-8
                    // bytes; anything else is taken as encrypted. ISO8859-1 maps each byte to one char
                    // and back, so GetBytes returns the exact bytes that were in the file.
                    if (!aEncrypted.StartsWith("<?xml", StringComparison.CurrentCultureIgnoreCase))
                        aEncrypted = FileEncryption.Decrypt(aEncoding.GetBytes(aEncrypted));
                    else
                        aEncrypted = Encoding.UTF8.GetString(aEncoding.GetBytes(aEncrypted));

					MemoryStream aMS = new MemoryStream();
					StreamWriter aSWWrite = new StreamWriter(aMS);
					aSWWrite.Write(aEncrypted);
					aSWWrite.Flush();
					aMS.Position = 0;

					aSettings = new Settings();
					XmlSerializer aSerializer = new XmlSerializer(typeof(Settings));
					TextReader aSRRead = new StreamReader(aMS);
					aSettings = (Settings)aSerializer.Deserialize(aSRRead);

					aMS.Close();
					aSRRead.Close();
					aSWWrite.Close();

					}
				catch(Exception e)
					{
					throw new Exception("An error occurred trying to load the Settings file.\nException Details:\n" + e.ToString(), e);
					}
				finally
					{
					// Runs even when loading fails, so the lock is released before the wrapped
					// exception reaches the caller.
					m_FileFunctions.UnlockFile(m_AppPath + "\\" + SETTINGS_FILE);
					}
				}

			return aSettings;
			}

		public void SaveSettingsFile(Settings pSettings)
			{
			using (MemoryStream aMS = new MemoryStream())
				{
				XmlSerializer aSerializer = new XmlSerializer(typeof(Settings));
				TextWriter aTW = new StreamWriter(aMS);
				aSerializer.Serialize(aTW, pSettings);
				aMS.Position = 0;
				BinaryReader aBR = new BinaryReader(aMS);
				Byte[] aReadBytes = new Byte[aMS.Length];
				int aTest = aBR.Read(aReadBytes, 0, aReadBytes.Length);

				using (FileStream aFS = new FileStream(m_AppPath + "\\" + SETTINGS_FILE, FileMode.Create))
					{
					// This header must stay a single line ending in CRLF, because LoadSettingsFile
					// discards exactly one line with ReadLine before reading the body.
					Byte[] aHeaderBytes = Encoding.GetEncoding("ISO8859-1").GetBytes("MiraTix Settings File\r\n");
					aFS.Write(aHeaderBytes, 0, aHeaderBytes.Length);
					aFS.Flush();
					// The serialized XML is written unencrypted after the header. LoadSettingsFile
					// accepts this because the body starts with "<?xml".
					aFS.Write(aReadBytes, 0, aReadBytes.Length);
					aFS.Flush();
					aFS.Close();
					}

				aBR.Close();
				aTW.Close();
				aMS.Close();
				}
			}

		private void LoadLocalSettingsFile()
			{
            m_LocalSettings = SettingsUtils.LoadLocalSettingsFile(m_FileFunctions, m_AppPath);
			}

		public void Save()
			{
            SettingsUtils.SaveLocalSettingsFile(m_LocalSettings, m_FileFunctions, m_AppPath);
			}

		private void LoadFormDefinitionsFile()
			{
			string aFile = m_AppPath + System.IO.Path.DirectorySeparatorChar + FORMDEFINITION_FILE;
            m_FormDefinitions = loadEncryptedFile<List<FormDefinition>>(aFile);
			}

        private void LoadLicenseDefinitionsFile()
            {
            string aFile = m_AppPath + System.IO.Path.DirectorySeparatorChar + LICENSEDEFINITION_FILE;
            m_LicenseDefinitions = loadEncryptedFile<List<ZenriTo.LicenseDefinition>>(aFile);
            }

        private void LoadFieldAssociationsFile()
            {
            string aFile = m_AppPath + System.IO.Path.DirectorySeparatorChar + FIELDASSOCIATIONS_FILE;
            m_FieldAssociations = loadEncryptedFile<FieldAssociations>(aFile);
            }

        #region Encrypted File Load
        /// <summary>
        /// Reads, decrypts and deserializes a whole file while it is locked. A blank path returns
        /// default(T). A missing or unreadable file throws, with the file name in the message and
        /// the cause as the inner exception. T needs a public parameterless constructor for
        /// Activator.CreateInstance and XmlSerializer.
        /// </summary>
        private T loadEncryptedFile<T>( string file )
            {
            if (string.IsNullOrWhiteSpace(file))
                return default(T);

            T retv = (T)Activator.CreateInstance(typeof(T));
            try
                {
                m_FileFunctions.LockFile( file );
                FileStream aFS = new FileStream( file, FileMode.Open );
                Byte[] aEncrypted = new Byte[ aFS.Length ];
                aFS.Read( aEncrypted, 0, aEncrypted.Length );
                aFS.Close();
                StringReader stringReader = new StringReader( FileEncryption.DecryptZALDERENFile( aEncrypted ) );

                retv = (T)new XmlSerializer( typeof( T ) ).Deserialize( stringReader );
                stringReader.Close();
                }
            catch ( Exception e )
                {
                retv = default(T);
                throw new Exception( String.Format( "An Error was thrown while trying to load the file{0}.\n\nException Details:\n{1}", file, e.Message ), e );
                }
            finally
                {
                // Unlock runs whether or not the read succeeded.
                m_FileFunctions.UnlockFile( file );
                }
            return retv;
            }
        #endregion
		#endregion


		#region Public Properties
		public List<FormDefinition> FormDefinitions
			{
			get
				{
				return m_FormDefinitions;
				}
			}

		public List<LicenseDefinition> LicenseDefinitions
			{
			get
				{
				return m_LicenseDefinitions;
				}
			}

		public LocalSettings CurrentLocalSettings
			{
			get
				{
				return m_LocalSettings;
				}
			set
				{
				m_LocalSettings = value;
				}
			}

		public FieldAssociations FieldNames
			{
			get
				{
				return m_FieldAssociations;
				}
			}
		#endregion


		#region Public Functions
		public String GetVersionNo()
			{
			// The version reported is that of the entry executable, not of this assembly.
			Assembly asmb = Assembly.GetEntryAssembly();
			AssemblyName asemblyName = asmb.GetName();
			Version appVersion = asemblyName.Version;
			TorvoVan.VersionNumber aVer = new TorvoVan.VersionNumber(appVersion);
			return aVer.ToString();
			}

		public FormDefinition.ReportType GetReportType(String pName, Boolean pFormName)
			{
			// Entry is returned when no definition matches.
			FormDefinition.ReportType type = FormDefinition.ReportType.Entry;
			FormDefinition aDef = FindDefinition(pName, pFormName);
			if (aDef != null)
				type = aDef.FormReportType;
			return type;
			}

		public FormDefinition.State GetStateUsedIn(String pName, Boolean pFormName)
			{
			// QLD is returned when no definition matches.
			FormDefinition.State type = FormDefinition.State.QLD;
			FormDefinition aDef = FindDefinition(pName, pFormName);
			if (aDef != null)
				type = aDef.StateUsedIn;
			return type;
			}
		
		public String GetFormTitle(String pFormName)
			{
			String aStr = String.Empty;
			FormDefinition aDef = FindDefinition(pFormName, true);
			if (aDef != null)
				aStr = aDef.Header;
			return aStr;
			}

		public String GetExpandableEquivalent(String pFormName)
			{
			String aStr = String.Empty;
			FormDefinition aDef = FindDefinition(pFormName, true);
			if (aDef != null)
				aStr = aDef.ExpandableEquivalent;
			return aStr;
			}

		public string GetTitleForExpandableEquivalent(string title)
			{
			// Returns null when definitions are not loaded or no title matches, whereas the other
			// lookups return an empty string or a default value.
			if (m_FormDefinitions == null)
				return null;

			FormDefinition aDef = m_FormDefinitions.FirstOrDefault(x =>
				x.TitleMatches.FirstOrDefault(y =>
					y.Equals(title, StringComparison.CurrentCultureIgnoreCase)) != null);
			if (aDef == null)
				return null;
			// An expandable form is its own equivalent, so the title passed in comes back
			// unchanged.
			if (aDef.IsExpandable)
				return title;

			return GetFormTitle( aDef.ExpandableEquivalent );
			}

		public Boolean IsExpandable(String pFormName)
			{
			Boolean aExp = false;
			FormDefinition aDef = FindDefinition(pFormName, true);
			if (aDef != null)
				aExp = aDef.IsExpandable;
			return aExp;
			}

        public Boolean HasStartAndEndPropertyTemplates(String pFormName)
            {
            bool retval = false;
            FormDefinition aDef = FindDefinition(pFormName, true);
            //since the start and end templates are associated with the expandable form definition,
            //so if we didn't find a referance to the form name we also need to look for the name in the start or end template file names,
            //as the form might be the collapsed version, which does not have start and end forms.
            if( aDef == null )
                aDef = FindDefinition( pFormName, false );
            if (aDef != null)
                retval = aDef.HasStartAndEndPropertyTemplates;
            return retval;
            }

        public string GetStartPropertyTemplate( String pFormName )
            {
            string retval = string.Empty;
            FormDefinition aDef = FindDefinition( pFormName, true );
            //since the start and end templates are associated with the expandable form definition,
            //so if we didn't find a referance to the form name we also need to look for the name in the start or end template file names,
            //as the form might be the collapsed version, which does not have start and end forms.
            if( aDef == null )
                aDef = FindDefinition( pFormName, false );
            if (aDef != null)
                retval = aDef.StartPropertyTemplateName;
            return retval;
            }

        public string GetEndPropertyTemplate( String pFormName )
            {
            string retval = string.Empty;
            FormDefinition aDef = FindDefinition( pFormName, true );
            //since the start and end templates are associated with the expandable form definition,
            //so if we didn't find a referance to the form name we also need to look for the name in the start or end template file names,
            //as the form might be the collapsed version, which does not have start and end forms.
            if( aDef == null )
                aDef = FindDefinition( pFormName, false );
            if (aDef != null)
                retval = aDef.EndPropertyTemplateName;
            return retval;
            }

        public string GetDefaultPropertyTemplate( String formName, MobilePropertyType type = MobilePropertyType.Default )
            {
            switch( type )
                {
                case MobilePropertyType.Start:
                    return GetStartPropertyTemplate( formName );
                case MobilePropertyType.End:
                    return GetEndPropertyTemplate( formName );
                default:
                // The default label sits above Default, so any other enum value also gets the
                // default template.
                case MobilePropertyType.Default:
                    return GetPropertyTemplate( formName, true);
                }
            }

        public String GetPropertyTemplate( String pFormName, Boolean getExpandable = true )
            {
            String aStr = String.Empty;
            FormDefinition aDef = FindDefinition( pFormName, true );
            //since the template is associated with the expandable form definition,
            //so if we didn't find a referance to the form name we also need to look for the name in the template file names,
            //as the form might be the collapsed version, so we'll return the expandable version, if it exists, and 
            //if "expandable" is true.
            if( aDef == null )
                aDef = FindDefinition( pFormName, false );
            if( aDef != null )
                {
                aStr = aDef.DefaultPropertyTemplateName;
                if( getExpandable && !aDef.IsExpandable )
                    aStr = GetPropertyTemplate( aDef.ExpandableEquivalent, false );
                }

            return aStr;
            }

        public Boolean IsValidFormType(String pFormName)
			{
			Boolean aValid = false;
			if (FindDefinition(pFormName, true) != null)
				aValid = true;
			return aValid;
			}

		public List<String> GetReportNames(Boolean pExpandableOnly, FormDefinition.State pState)
			{
			List<String> aNames = new List<String>();
			// Only definitions for the given state are listed, in definition-list order.
			// pExpandableOnly drops the non-expandable ones.
			foreach (FormDefinition aDef in m_FormDefinitions)
				{
				if (aDef.StateUsedIn == pState)
					{
					Boolean aKeepGoing = true;
					if (pExpandableOnly && !aDef.IsExpandable)
						aKeepGoing = false;

					if (aKeepGoing)
						aNames.Add(aDef.FormName);
					}
				}

			return aNames;
			}

		public String FindFormName(String strTitle)
			{
			String aFoundFormName = String.Empty;
			foreach (FormDefinition aDef in m_FormDefinitions)
				{
				// IndexOf needs an exact, case-sensitive match, unlike
				// GetTitleForExpandableEquivalent, which ignores case.
				if (aDef.TitleMatches.IndexOf(strTitle) > -1)
					{
					aFoundFormName = aDef.FormName;
					break;
					}
				}

			if (aFoundFormName == string.Empty)
				aFoundFormName = "INVALID REPORT TYPE";

			return aFoundFormName;
			}

		public Boolean UsesTicksAndCrosses(String pFormName)
			{
			Boolean aUsesTC = false;
			FormDefinition aDef = FindDefinition(pFormName, true);
			if (aDef != null)
				aUsesTC = aDef.TicksAndCrosses;
			return aUsesTC;
			}

		public Boolean HasPostCodeFileField(String pFormName)
			{
			Boolean aRes = false;
			FormDefinition aDef = FindDefinition(pFormName, true);
			if (aDef != null)
				aRes = aDef.HasPostCodeField;
			return aRes;
			}
		#endregion

		#region Private Functions
		private FormDefinition FindDefinition(String name, Boolean formName)
			{
            // Null, empty or whitespace names never match.
            if (string.IsNullOrWhiteSpace(name))
                return null;

			Int32 foundindex = -1;
			FormDefinition aDefinition;
			if(formName)
				foundindex = m_FormDefinitions.FindIndex(f => (f.FormName.Equals(name, StringComparison.CurrentCultureIgnoreCase) || f.OtherNames.FirstOrDefault(n => n.Equals(name, StringComparison.CurrentCultureIgnoreCase)) != null) );

			if (foundindex == -1) // if index still not found -
				{
				for (Int32 i = 0; i < m_FormDefinitions.Count; i++)
					{
					// For forms with start and end templates, the name is matched as a
					// case-sensitive substring of either template name. Otherwise it must equal
					// the default template name exactly. The first definition in list order wins.
					if( m_FormDefinitions[ i ].HasStartAndEndPropertyTemplates )
						{
						if( m_FormDefinitions[ i ].StartPropertyTemplateName.Contains( name ) || m_FormDefinitions[ i ].EndPropertyTemplateName.Contains( name ) )
							{
							foundindex = i;
							break;
							}
						}
					else if( m_FormDefinitions[ i ].DefaultPropertyTemplateName == name )
						{
						foundindex = i;
						break;
						}
					} 
				} 

			aDefinition = null;
			if (foundindex > -1)
				aDefinition = m_FormDefinitions[foundindex];

			return aDefinition;
			}


        public static string[] formCodeAndVersionFromTitle( string title )
            {
            if( string.IsNullOrWhiteSpace( title ) )
                return null;
            string[] retv = new string[2];

            string[] buffer = title.Split( '@' );
            retv[ 0 ] = buffer[ 0 ].Trim();
            if( buffer.Length > 1 )
                retv[ 1 ] = buffer[ 1 ].ToLower().Trim().TrimStart( 'v' );

            return retv;
            }
        #endregion

		#region Class Variables
		private LocalSettings m_LocalSettings;
		private String m_AppPath;
		private List<FormDefinition> m_FormDefinitions;
		private List<LicenseDefinition> m_LicenseDefinitions;
		private FieldAssociations m_FieldAssociations;
		private FileFunctions m_FileFunctions;

		#endregion


		}

	public class SettingsMessagingSystem
		{
		private SettingsMessagingSystem()
			{
			// These are the same values as in DefaultSettings, so both places need changing
			// together.
			m_PortNo = 2657;
			m_Timeout = 2000;
			m_LoggingOn = false;
			}


		~SettingsMessagingSystem()
			{}

		#region Public Properties
		[XmlAttribute("PortNo")]
		public Int32 PortNo
			{
			get
				{
				return m_PortNo;
				}
			set
				{
				m_PortNo = value;
				}
			}
		[XmlAttribute("Timeout")]
		public Int32 Timeout
			{
			get
				{
				return m_Timeout;
				}
			set
				{
				m_Timeout = value;
				}
			}
		[XmlAttribute("LoggingOn")]
		public Boolean LoggingOn
			{
			get
				{
				return m_LoggingOn;
				}
			set
				{
				m_LoggingOn = value;
				}
			}

		public static SettingsMessagingSystem DefaultSettings
			{
			get
				{
				// A new instance is built on each access, so changing the returned object never
				// alters later defaults.
				SettingsMessagingSystem aSettings = new SettingsMessagingSystem();
				aSettings.m_LoggingOn = false;
				aSettings.PortNo = 2657;
				aSettings.Timeout = 2000;

				return aSettings;
				}
			}
		#endregion

		#region Private Variables
		private Int32 m_PortNo;
		private Int32 m_Timeout;
		private Boolean m_LoggingOn;
		#endregion
		}
	}
