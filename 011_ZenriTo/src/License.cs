/* this file contains functions which check a registration file.
 *  This file sits in the data folder (by default C:\ZALDERENForms\data), and has a file name which must start with ZALDERENForms...
 *  (that being ZALDERENForms.ini and ZALDERENForms1.ini)
 * To authenticate that the code works, the rego is calculated again and compared.
 * If the check sum is invalid than the rego is not valid.
 * */

using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Diagnostics;

namespace ZenriTo
{
	/// <summary>
	/// Finds the registration files in the data folder and turns each one into a LicenseDetails,
	/// combining the code check done by Registration with expiry, user type and package rules.
	/// </summary>
	public static class License
	{
		/// <summary>
		/// Used only when BrateNia.Utils.GetDataFolderPath throws.
		/// </summary>
		private const string ADLFORMS_DATA_FOLDER = @"C:\ZALDERENForms\data";

		/// <summary>
		/// Returns one LicenseDetails per file in the data folder named ZALDERENForms.ini or
		/// ZALDERENForms followed by an integer, sorted by user name and then client number.
		/// pFormFilePaths is replaced with a new list of the distinct forms folders read from those
		/// files. pDefaultZALDERENFormsFolder is only filled in when the caller passed it blank. If
		/// the folder cannot be listed, the result is an empty list.
		/// </summary>
		public static List<LicenseDetails> CheckForCurrentMiraTixLicense( List<LicenseDefinition> AllMiraTixPackages, ref string pDefaultZALDERENFormsFolder, ref List<string> pFormFilePaths )
		{
			List< LicenseDetails > licenses = new List< LicenseDetails >();
			// These locals are declared once and passed by ref to Registration.CheckRego on every
			// pass of the loop, so each file's values are written over the previous file's.
			string FormsFilesFolder = string.Empty;
			string TemplatesFilesFolder = string.Empty;
			string UserName = string.Empty;
			string ExpiryDate = string.Empty;
			string ClientNum = string.Empty;
			string ZALDERENFormsDataFilesFolder = string.Empty;
			string state = string.Empty;
			// The caller's list is discarded here, so paths from an earlier call never carry over.
			pFormFilePaths = new List< string >();
			
			try
			{
                ZALDERENFormsDataFilesFolder = BrateNia.Utils.GetDataFolderPath();
			}
			catch(Exception ex)
			{
				TorvoVan.Log.Print(ex);
				ZALDERENFormsDataFilesFolder = ADLFORMS_DATA_FOLDER;
			}

			// Stays null only when GetFiles throws, and the check below relies on that.
			string[] iniFiles = null;
			try
			{
				TorvoVan.Log.Print("Attempting to Read files in: " + ZALDERENFormsDataFilesFolder );
				iniFiles = Directory.GetFiles( ZALDERENFormsDataFilesFolder, "ZALDERENForms*.ini", SearchOption.TopDirectoryOnly );
			}
			catch(Exception ex)
			{
				TorvoVan.Log.Print(ex);
			}
			
			if(iniFiles == null)
			{
				return licenses;
			}

			foreach (string regFile in iniFiles)
			{
				bool isValidFileName = false;

				// The suffix left after removing the prefix must be empty or parse as an Int32.
				// For example, ZALDERENForms.ini gives "" and is accepted, ZALDERENForms1.ini
				// gives "1" and is accepted, and ZALDERENFormsOld.ini gives "Old", fails
				// Convert.ToInt32 and is skipped silently.
				string sSuffix = Path.GetFileNameWithoutExtension(regFile).Replace("ZALDERENForms", String.Empty);
				if (sSuffix.Length > 0)
				{
					try { Convert.ToInt32(sSuffix); isValidFileName = true; }
					catch (Exception) { }
				}
				else
					isValidFileName = true;
				if (isValidFileName)
				{
					LicenseDetails licenseDetails = new LicenseDetails();
					licenseDetails.Packages = new List<LicenseDefinition>();
					licenseDetails.RegoFileName = Path.GetFileName(regFile);
					// CheckRego rethrows any read error wrapped in a new Exception. Nothing
					// catches it here, so one unreadable file ends the whole call.
					licenseDetails.IsValidLicense = Registration.CheckRego(regFile, ref UserName, ref licenseDetails.UserType, ref FormsFilesFolder, ref TemplatesFilesFolder, ref ExpiryDate, ref ClientNum, ref state, ref licenseDetails.CompanyName, ref licenseDetails.TradingName, ref licenseDetails.Address, ref licenseDetails.PostalAddress, ref licenseDetails.ContactInfo, ref licenseDetails.useTradingNameOnly);
					// Keeps the bare code-check result, because IsValidLicense may be cleared
					// below by the expiry, demo or package rules.
					licenseDetails.AreRegoDetailsValid = licenseDetails.IsValidLicense;
					licenseDetails.UserName = UserName;
					// An expiry date that cannot be parsed falls back to 1 Jan 1999, which puts
					// the licence past its grace period and marks it expired.
					if (!DateTime.TryParse(ExpiryDate, out licenseDetails.ExpiryDate))
						licenseDetails.ExpiryDate = new DateTime(1999, 1, 1);
					// A 31-day grace period follows the expiry date. An expiry 10 days ago gives
					// 31 - 10 = 21 days left, and an expiry 31 or more days ago gives 0 or less,
					// so the licence counts as expired.
					licenseDetails.DaysLeftInGrace = (licenseDetails.ExpiryDate.AddDays(31) - DateTime.Today).Days;
					licenseDetails.IsExpired = licenseDetails.DaysLeftInGrace <= 0;
					licenseDetails.ClientNum = ClientNum;
					licenseDetails.State = state;
					licenseDetails.Packages = Registration.GetPackagesUsed( regFile, AllMiraTixPackages );
					// A licence with a correct code is still invalid when it is expired, has a
					// user type starting with "demo" in any case, or names no known package.
					if (licenseDetails.IsExpired || licenseDetails.UserType.ToLower().StartsWith("demo") || licenseDetails.Packages.Count == 0)
						licenseDetails.IsValidLicense = false;
					
					
					// The first file processed that yields a folder sets the default, and the
					// order here is GetFiles order, before the final sort.
					if (string.IsNullOrWhiteSpace(pDefaultZALDERENFormsFolder)) pDefaultZALDERENFormsFolder = FormsFilesFolder;
					if (!pFormFilePaths.Contains(FormsFilesFolder))
						pFormFilePaths.Add(FormsFilesFolder);
					
					// This fallback runs after validity is decided. A licence with no matching
					// packages stays invalid, but still lists the packages for its state.
					if (licenseDetails.Packages.Count == 0)
					{
						licenseDetails.Packages = Registration.getPackagesForState( licenseDetails.State, AllMiraTixPackages);
					}
					
					licenses.Add(licenseDetails);
				}
			}


			 // Sorting happens after all files are read, so the returned order does not depend on
			 // the directory listing.
			 return licenses.OrderBy(a => a.UserName).ThenBy(a => a.ClientNum).ToList();

		}

		/// <summary>
		/// Passes each definition to AddLicense. A null source adds nothing.
		/// </summary>
		public static void AddLicenseRange(List<LicenseDefinition> source, List<LicenseDefinition> destLicenses)
		{
			if(source == null) return;
			

			foreach(LicenseDefinition sourceLicence in source)
			{
				AddLicense(sourceLicence, destLicenses);
			}
		}
		
		/// <summary>
		/// Appends pLicense only when no entry with the same Code, compared case-insensitively, is
		/// already in the list. A null pLicense is ignored.
		/// </summary>
		public static void AddLicense(LicenseDefinition pLicense, List<LicenseDefinition> pValidLicenses)
		{
			if(pLicense == null) return;
			if(pValidLicenses == null) pValidLicenses = new List<LicenseDefinition>();
			
			bool isExisting = false;
			foreach(LicenseDefinition tmp in pValidLicenses)
			{
				if(String.Compare(tmp.Code, pLicense.Code, true) == 0)
				{
					isExisting = true;
					break;
				}
			}
			
			if(!isExisting)
				pValidLicenses.Add(pLicense);
		}
	}


	/// <summary>
	/// A package definition loaded through XmlSerializer, with every value stored as an XML
	/// attribute of the LicenseDefinition element.
	/// </summary>
	[XmlRootAttribute("LicenseDefinition")]
	public class LicenseDefinition
	{
		#region Private Fields
		private string m_Name;
		private string m_Code;
		private List<string> m_FormNames;
		private string m_Dictionary;
		private string m_State;
		#endregion
		
		#region Constructors

		/// <summary>
		/// Both constructors create an empty FormNames list, so FormNames is non-null unless it is
		/// set to null later.
		/// </summary>
		public LicenseDefinition()
		{
			m_FormNames = new List<string>();
		}
		
		public LicenseDefinition(string pName)
		{
			m_Name = pName;
			m_FormNames = new List<string>();
		}
		#endregion
		
		#region Public Attributes
		
		[XmlAttribute("Name")]
		public string Name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}
		
		[XmlAttribute("Code")]
		public string Code
		{
			get { return m_Code; }
			set { m_Code = value; }
		}
		
		/// <summary>
		/// Exists only so XmlSerializer can store the form names list as one attribute string.
		/// TorvoVan.Utils converts in each direction, and code should use FormNames instead.
		/// </summary>
		[XmlAttribute("FormNames")]
		public string XMLOnlyFormNamesDONTUSE
		{
			get { return TorvoVan.Utils.ConvertListOfStringToXMLSafeString(m_FormNames); }
			set { m_FormNames = TorvoVan.Utils.ConvertXMLSafeStringToListOfString(value); }
		}
		
		[XmlAttribute("Dictionary")]
		public string Dictionary
		{
			get { return m_Dictionary; }
			set { m_Dictionary = value; }
		}
		
		/// <summary>
		/// Matched against a licence's state by Registration.getPackagesForState and
		/// GetPackagesUsed.
		/// </summary>
		[XmlAttribute("State")]
		public string State
		{
			get { return m_State; }
			set { m_State = value; }
		}
		
		/// <summary>
		/// Excluded from serialization because XMLOnlyFormNamesDONTUSE already carries the same
		/// list.
		/// </summary>
		[XmlIgnore]
		public List<string> FormNames
		{
            get { return m_FormNames; }
			set { m_FormNames = value; }
		}
		#endregion

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>
	/// The result for one registration file, filled in by License.CheckForCurrentMiraTixLicense.
	/// Several members are plain fields because Registration.CheckRego writes straight into them
	/// through ref parameters.
	/// </summary>
	public class LicenseDetails
	{
		public List<LicenseDefinition> Packages;
		public DateTime ExpiryDate;
		public bool IsExpired { get; set;}
		/// <summary>
		/// Counts days to the end of the 31-day grace period after ExpiryDate, not days to
		/// ExpiryDate itself.
		/// </summary>
		public int DaysLeftInGrace { get; set; }
		public string RegoFileName { get; set; }
		public string UserName;
		public string ClientNum;
		public string UserType;
		public string State;
		public string CompanyName;
		public string TradingName;

		/// <summary>
		/// Address and PostalAddress each hold five pipe-separated parts: three lines, the state
		/// and the post code. ContactInfo holds phone, fax and mobile.
		/// </summary>
		public string Address;
		public string PostalAddress;
		public string ContactInfo;

		/// <summary>
		/// Cleared for expired, demo or package-less licences. AreRegoDetailsValid keeps only the
		/// outcome of the code check.
		/// </summary>
		public bool IsValidLicense;
		public bool AreRegoDetailsValid;
		public bool useTradingNameOnly;

		
		/// <summary>
		/// Returns the registration details as a single pipe separated line.
		/// </summary>
		/// <c>clientNum|companyName|tradingName|Address|PostalAddress|ContactInfo</c>
		public string stringRegoDetailsAsSingleLine()
		{
			// Address, PostalAddress and ContactInfo already contain pipes, so the line actually
			// has 16 pipe-separated values.
			return string.Format("{0}|{1}|{2}|{3}|{4}|{5}", ClientNum, CompanyName, TradingName, Address, PostalAddress, ContactInfo);
		}	
		
		public override string ToString()
		{
			// The checks below are in priority order and only the first tag that applies is shown.
			// For example, with DaysLeftInGrace 20 the text is "[20 Days Remaining] name (#123)"
			// even if the details are also invalid.
			string retVal = string.Format("{0} (#{1})", UserName, ClientNum);
			if (IsExpired)
				return "[EXPIRED] " + retVal;
			else if (DaysLeftInGrace < 31)
				return string.Format("[{0} Days Remaining] {1}", DaysLeftInGrace, retVal);
			else if (!AreRegoDetailsValid)
				return "[InValid] " + retVal;
			
			return retVal;
		}

		/// <summary>
		/// Returns null rather than an empty sequence when Packages is null. The query runs lazily
		/// over the current Packages list.
		/// </summary>
		public IEnumerable<string> AvailableStates()
		{
			if (Packages == null)
				return null;
			return from LicenseDefinition ld in Packages
				select ld.State;
		}
	}

	/// <summary>
	/// Reads the fields of a registration file and checks its registration code against a code
	/// recomputed from those fields.
	/// </summary>
	public static class Registration
	{
		#region "Constant"
		/// <summary>
		/// Keys looked up in RegistrationFile.RegistrationData, except FORMS FOLDER and TEMPLATE
		/// FOLDER, which come from FileLocationData.
		/// </summary>
		private const string CLIENT = "CLIENT #";
		private const string DISPLAYNAME = "DISPLAY NAME";
		private const string TRADING_NAME = "TRADING NAME"; 
		private const string STATE = "STATE";
		private const string NAME = "NAME";
		
		private const string FORMS_FOLDER = "FORMS FOLDER";
		private const string TEMPLATE_FOLDER = "TEMPLATE FOLDER";
		private const string EXPIRY_DATE = "EXPIRY DATE";
		private const string PACKAGES_USED = "PACKAGES USED";
		private const string USER_CODE = "USER CODE";
		
		private const string ADDRESS1 = "ADD1";
		private const string ADDRESS2 = "ADD2";
		private const string ADDRESS3 = "ADD3";
		private const string POST_CODE = "POST CODE";
		private const string POSTAL_ADDRESS1 = "POSTAL ADD1";
		private const string POSTAL_ADDRESS2 = "POSTAL ADD2";
		private const string POSTAL_ADDRESS3 = "POSTAL ADD3";
		private const string POSTAL_STATE = "POSTAL STATE";
		private const string POSTAL_POST_CODE = "POSTAL POST CODE";
		private const string USER_TYPE = "USER TYPE";
		private const string REGISTRATION_CODE = "REGISTRATION CODE";
		private const string TRADING_NAME_ONLY = "TRADING NAME ONLY DEFAULT";
		private const string PHONE = "PHONE";
		private const string FAX = "FAX";
		private const string MOBILE = "MOBILE";

		#endregion
		

		/// <summary>
		/// Builds the string that the code is computed from. It concatenates the fields in a fixed
		/// order, strips tabs from the package list, writes the expiry as dd/MM/yyyy (01/01/1999
		/// when it cannot be parsed), uppercases everything and removes spaces and NUL characters.
		/// The final step is delegated to the two-argument overload.
		/// </summary>
		public static bool CheckRego(string pUserCode,
						  string pCompanyName,
						  string pTradingName,
						  string pAddress1,
						  string pPostalAddress1,
						  string pUserType,
						  string pExpiryDate,
						  string pPackageList,
						  string pRegoCode)
		{
			string s1 = "";
			
			s1 = pPackageList.Replace("\t", "");
			
			DateTime expiryDate;
			if (!DateTime.TryParse(pExpiryDate, out expiryDate))
				expiryDate = new DateTime(1999, 1, 1);
			// In a .NET custom format, "/" is the current culture's date separator, and TryParse
			// above also uses the current culture. The value string therefore depends on the
			// machine's culture settings.
			string exp = expiryDate.ToString("dd/MM/yyyy");
			return CheckRego((pUserCode + pCompanyName + pTradingName + pAddress1 + pPostalAddress1 + pUserType + exp + s1).ToUpper().Replace(" ", "").Replace("\0", ""), pRegoCode);
		}
			
			
		/// <summary>
		/// Gives only the code-check result and discards every field that was read.
		/// </summary>
		public static bool CheckRego(string pFilePath)
		{
			string junk = string.Empty;
			return Registration.CheckRego(pFilePath, new string[]{}, ref junk, ref junk, ref junk);
		}


		/// <summary>
		/// pRequiredPackages is not used, and the unneeded outputs all go into shared throwaway
		/// variables.
		/// </summary>
		public static bool CheckRego(string pFilePath, string[] pRequiredPackages, ref string pUserName, ref string pZALDERENFormsFilesFolder, ref string pZALDERENFormsTemplateFolder)
		{
			string junk = string.Empty;
			bool junk2 = false;
			return CheckRego( pFilePath, ref pUserName, ref junk, ref pZALDERENFormsFilesFolder, ref pZALDERENFormsTemplateFolder, ref junk, ref junk, ref junk, ref junk, ref junk, ref junk, ref junk, ref junk, ref junk2);
		}

		/// <summary>
		/// Fills the ref outputs from the registration file and returns true only when all nine
		/// fields that feed the code are present and the recomputed code matches REGISTRATION CODE.
		/// Any failure is rethrown as a new Exception naming the last recorded step. tradingName
		/// and companyName are written only when their keys exist, so otherwise the caller's values
		/// remain.
		/// </summary>
		public static bool CheckRego(string pFilePath, ref string pUserName, ref string userType, ref string pZALDERENFormsFilesFolder, ref string pZALDERENFormsTemplateFolder, ref string pLicenseExpiryDate, ref string clientNum, ref string state, ref string companyName, ref string tradingName, ref string address, ref string postalAddress, ref string contactInfo, ref bool useTradingNameOnly)
		{
			bool retVal = false;
				
			// Updated before some reads so that the rethrown message can name the step that
			// failed.
			string CurrentStepPerformedInTryCatch = "Opening File";
			
#region read the rego file in the rego folder 
			
			BrateNia.RegistrationFile rgFile = new BrateNia.RegistrationFile( pFilePath );
			
			try
			{
				CurrentStepPerformedInTryCatch = TRADING_NAME;
				pUserName = string.Empty;

				
				if(rgFile.RegistrationData.ContainsKey(TRADING_NAME))
				{
					tradingName = rgFile.RegistrationData[TRADING_NAME].Trim();
				}
				
				if ( rgFile.RegistrationData.ContainsKey( NAME ) )
				{
					companyName = rgFile.RegistrationData[NAME].Trim() ;
				}
				
				
				if (rgFile.RegistrationData.ContainsKey(TRADING_NAME_ONLY)) {
					bool.TryParse( rgFile.RegistrationData[TRADING_NAME_ONLY], out useTradingNameOnly);
				}
				
				
				// The name shown comes from DISPLAY NAME when it is not blank, then TRADING NAME,
				// then NAME. The chosen value is used untrimmed for the first two.
				if (rgFile.RegistrationData.ContainsKey(DISPLAYNAME) && rgFile.RegistrationData[DISPLAYNAME].Trim().Length > 0)
				{
					pUserName = rgFile.RegistrationData[DISPLAYNAME];
				}
				else if(!string.IsNullOrWhiteSpace(tradingName))
				{
					pUserName = rgFile.RegistrationData[TRADING_NAME];
				}
				else if(!string.IsNullOrWhiteSpace(companyName))
				{
					CurrentStepPerformedInTryCatch = NAME;
					companyName = rgFile.RegistrationData[NAME].Trim() ;
					pUserName = companyName;
				}

				
				if(rgFile.RegistrationData.ContainsKey(STATE))
				{
					state = rgFile.RegistrationData[STATE];
				}

				// Setup the complete address, postalAddress, contact info variables
				//In case the file doesn't contain these details, then the blank values are set here.

				string _null = string.Empty;
				string ADD1= _null, ADD2= _null, ADD3= _null, POSTCODE= _null;
				if(rgFile.RegistrationData.ContainsKey(ADDRESS1))
				{
					ADD1 = rgFile.RegistrationData[ADDRESS1].Trim();
				}
				if(rgFile.RegistrationData.ContainsKey(ADDRESS2))
				{
					ADD2 = rgFile.RegistrationData[ADDRESS2].Trim();
				}
				if(rgFile.RegistrationData.ContainsKey(ADDRESS3))
				{
					ADD3 = rgFile.RegistrationData[ADDRESS3].Trim();
				}
				if(rgFile.RegistrationData.ContainsKey(POST_CODE))
				{
					POSTCODE = rgFile.RegistrationData[POST_CODE].Trim() ;
				}
				
				// The state appears in the address as well as in its own output, between ADD3 and
				// the post code.
				address = string.Format("{0}|{1}|{2}|{3}|{4}", ADD1, ADD2, ADD3, state, POSTCODE);
				
				
				string POSTAL_ADD1= _null, POSTAL_ADD2= _null, POSTAL_ADD3= _null, POSTALSTATE= _null, POSTALPOSTCODE = _null;
				if(rgFile.RegistrationData.ContainsKey(POSTAL_ADDRESS1))
				{
					POSTAL_ADD1= rgFile.RegistrationData[POSTAL_ADDRESS1].Trim();
				}
				if(rgFile.RegistrationData.ContainsKey(POSTAL_ADDRESS2))
				{
					POSTAL_ADD2= rgFile.RegistrationData[POSTAL_ADDRESS2].Trim();
				}
				if(rgFile.RegistrationData.ContainsKey(POSTAL_ADDRESS3))
				{
					POSTAL_ADD3= rgFile.RegistrationData[POSTAL_ADDRESS3].Trim();
				}
				if(rgFile.RegistrationData.ContainsKey(POSTAL_STATE))
				{
					POSTALSTATE= rgFile.RegistrationData[POSTAL_STATE].Trim();
				}
				if(rgFile.RegistrationData.ContainsKey(POSTAL_POST_CODE))
				{
					POSTALPOSTCODE = rgFile.RegistrationData[POSTAL_POST_CODE].Trim() ;
				}


				postalAddress = string.Format("{0}|{1}|{2}|{3}|{4}", POSTAL_ADD1, POSTAL_ADD2, POSTAL_ADD3, POSTALSTATE, POSTALPOSTCODE);
				
				string PHONE_NO= _null, FAX_NO= _null, MOBILE_NO= _null;
				if(rgFile.RegistrationData.ContainsKey(PHONE))
				{
					PHONE_NO = rgFile.RegistrationData[PHONE].Trim();
				}
				if(rgFile.RegistrationData.ContainsKey(FAX))
				{
					FAX_NO = rgFile.RegistrationData[FAX].Trim();
				}
				if(rgFile.RegistrationData.ContainsKey(MOBILE))
				{
					MOBILE_NO = rgFile.RegistrationData[MOBILE].Trim();
				}
				contactInfo = string.Format("{0}|{1}|{2}", PHONE_NO, FAX_NO, MOBILE_NO);
				
				
				CurrentStepPerformedInTryCatch = FORMS_FOLDER;
				pZALDERENFormsFilesFolder = string.Empty;
				if (rgFile.FileLocationData.ContainsKey(FORMS_FOLDER))
				{
					pZALDERENFormsFilesFolder = rgFile.FileLocationData[FORMS_FOLDER];
				}
				
				CurrentStepPerformedInTryCatch = TEMPLATE_FOLDER;
				pZALDERENFormsTemplateFolder = string.Empty;
				if (rgFile.FileLocationData.ContainsKey(TEMPLATE_FOLDER))
				{
					pZALDERENFormsTemplateFolder = rgFile.FileLocationData[TEMPLATE_FOLDER];
				}
				
				CurrentStepPerformedInTryCatch = EXPIRY_DATE;
				pLicenseExpiryDate = string.Empty;
				if (rgFile.RegistrationData.ContainsKey(EXPIRY_DATE))
				{
					pLicenseExpiryDate = rgFile.RegistrationData[EXPIRY_DATE];
				}
				
				clientNum = string.Empty;
				if (rgFile.RegistrationData.ContainsKey(CLIENT))
				{
					clientNum = rgFile.RegistrationData[CLIENT];
				}

				userType = string.Empty;
				if (rgFile.RegistrationData.ContainsKey(USER_TYPE))
				{
					userType = rgFile.RegistrationData[USER_TYPE];
				}
				// Demo users get their user type added in brackets at the front of the name, so
				// CheckForCurrentMiraTixLicense also sorts them by that prefix.
				if (userType.ToLower().StartsWith("demo"))
				{
					pUserName = string.Format("[{0}]{1}", userType, pUserName);
				}
				
#endregion				
				
				
				CurrentStepPerformedInTryCatch = "Check Rego Call";
				// If any one of these keys is missing, the code is not checked and the result
				// stays false, but all the other outputs have already been filled in.
				if(	rgFile.RegistrationData.ContainsKey(USER_CODE) &&
				   	rgFile.RegistrationData.ContainsKey(NAME) &&
				   	rgFile.RegistrationData.ContainsKey(TRADING_NAME) &&
				   	rgFile.RegistrationData.ContainsKey(ADDRESS1) &&
				   	rgFile.RegistrationData.ContainsKey(POSTAL_ADDRESS1) &&
				   	rgFile.RegistrationData.ContainsKey(USER_TYPE) &&
				   	rgFile.RegistrationData.ContainsKey(EXPIRY_DATE) &&
				   	rgFile.RegistrationData.ContainsKey(PACKAGES_USED) &&
				   	rgFile.RegistrationData.ContainsKey(REGISTRATION_CODE))
				{
					retVal = Registration.CheckRego( 	rgFile.RegistrationData[USER_CODE],
													 	rgFile.RegistrationData[NAME],
													 	rgFile.RegistrationData[TRADING_NAME],
													 	rgFile.RegistrationData[ADDRESS1],
													 	rgFile.RegistrationData[POSTAL_ADDRESS1],
													 	rgFile.RegistrationData[USER_TYPE],
													 	rgFile.RegistrationData[EXPIRY_DATE],
													 	rgFile.RegistrationData[PACKAGES_USED],
													 	rgFile.RegistrationData[REGISTRATION_CODE]);
				};//if
				
			}
			catch ( Exception ex )
			{
				throw new Exception( "Error thrown on " + CurrentStepPerformedInTryCatch + " :\n\n" + ex.Message + "\n\nStack Trace:\n" + ex.StackTrace );
			}
			
			return retVal;
			
		}//CheckRego()
		
		/// <summary>
		/// Returns the definitions whose Code appears as a substring of PACKAGES USED, comparing
		/// case-insensitively. For demo user types it also includes every definition when the type
		/// contains ALLSTATES, or the definitions whose State appears in the type.
		/// </summary>
		public static List<LicenseDefinition> GetPackagesUsed( string regPath, List<LicenseDefinition> requiredPackages)
		{
			List<LicenseDefinition> retList = new List<LicenseDefinition>();
			BrateNia.RegistrationFile rgFile = new BrateNia.RegistrationFile( regPath );
			
			if(requiredPackages == null || requiredPackages.Count == 0) return retList;
			if (!rgFile.RegistrationData.ContainsKey(PACKAGES_USED)) return retList;

			string pkgCode = rgFile.RegistrationData[PACKAGES_USED].ToUpper();
			string userType = string.Empty;
			if (rgFile.RegistrationData.ContainsKey(USER_TYPE))
			{
				userType = rgFile.RegistrationData[USER_TYPE].ToUpper();
			}
			// Clearing a non-demo user type means the state-based rules below can only apply to
			// demo users.
			if (!userType.StartsWith("DEMO")) userType = string.Empty;
			foreach(LicenseDefinition ld in requiredPackages)
			{
					// Substring matching means a short code also matches any longer code that
					// contains it.
					if( pkgCode.Contains(ld.Code.ToUpper()) || userType.Contains("ALLSTATES") || userType.Contains(ld.State.ToUpper()) )
					{
					retList.Add(ld);
				}
			}
			return retList;
		}

		/// <summary>
		///check the validity of a code
		/// </summary>
		public static bool CheckRego(string pValueString, string pRegoCode)
		{
			bool retVal = false;
			System.Text.Encoding ascii = System.Text.Encoding.GetEncoding("ISO8859-1");	// this encoding covers rego ASCII character code up to 239.
			
			long lc = 0;
			long lv = 0;
			// i is 1-based. Each character's ISO-8859-1 byte is divided by its position, six fixed
			// positions get an extra adjustment, and the scaled result is added into the running
			// total lc.
			for (int i = 1; i < pValueString.Length + 1; i++)
			{
				lv = Convert.ToInt64(ascii.GetBytes((pValueString.Substring(i - 1, 1)))[0]);
				double tmpDividedByI = ( Convert.ToDouble(lv) / Convert.ToDouble(i));



				switch (i)
				{
					case 3:
						lv = (long) TorvoVan.MathFunctions.DoRound(tmpDividedByI * 57,1);
						break;
					case 9:
						lv = (long) TorvoVan.MathFunctions.DoRound(tmpDividedByI - 7,1);
						break;
					case 18:
						lv = (long) TorvoVan.MathFunctions.DoRound(tmpDividedByI * 2,1);
						break;
					case 27:
						lv = (long) TorvoVan.MathFunctions.DoRound(tmpDividedByI - 11,1);
						break;
					case 39:
						lv = (long) TorvoVan.MathFunctions.DoRound(tmpDividedByI + 56,1);
						break;
					case 46:
						lv = (long) TorvoVan.MathFunctions.DoRound(tmpDividedByI - 87,1);
						break;

				}
				lc += (long)TorvoVan.MathFunctions.DoRound( (Convert.ToDouble(lv) / Convert.ToDouble(i)) * 333,1);
			}

			// lc and fifteen of its multiples are joined into one long string of decimal digits,
			// with some multipliers used more than once.
			string tmpRegoCode1= lc.ToString();
			if (tmpRegoCode1.Contains("."))
			{
				tmpRegoCode1= tmpRegoCode1.Replace(".", "");
			}
			
			long l = lc * 2;
			string t1 = l.ToString().Trim();
			l = lc * 7;
			string t2 = l.ToString().Trim();
			l = lc * 18;
			string t3 = l.ToString().Trim();
			
			tmpRegoCode1= tmpRegoCode1 + t1 + t2 + t3;
			
			l = lc * 11;
			t1 = l.ToString().Trim();
			l = lc * 6;
			t2 = l.ToString().Trim();
			l = lc * 13;
			t3 = l.ToString().Trim();
			
			tmpRegoCode1= tmpRegoCode1 + t1 + t2 + t3;
			
			l = lc * 4;
			t1 = l.ToString().Trim();
			l = lc * 3;
			t2 = l.ToString().Trim();
			l = lc * 28;
			t3 = l.ToString().Trim();
			
			tmpRegoCode1= tmpRegoCode1 + t1 + t2 + t3;
			
			l = lc * 17;
			t1 = l.ToString().Trim();
			l = lc * 21;
			t2 = l.ToString().Trim();
			l = lc * 9;
			t3 = l.ToString().Trim();
			
			tmpRegoCode1= tmpRegoCode1 + t1 + t2 + t3;
			
			l = lc * 5;
			t1 = l.ToString().Trim();
			l = lc * 27;
			t2 = l.ToString().Trim();
			l = lc * 3;
			t3 = l.ToString().Trim();
			
			tmpRegoCode1= tmpRegoCode1 + t1 + t2 + t3;

			string RegoCode1 = string.Empty;
			
			tmpRegoCode1= tmpRegoCode1.Replace(".", "");
			string tmpRegoCode2 = tmpRegoCode1;
			string tmpRegoCode = tmpRegoCode1;
			tmpRegoCode1= string.Empty;

			// Each pass interleaves the digit string with its own reverse, doubling its length.
			// For example, "123" becomes "132231". The unshuffled digits are put in front before
			// the next pass.
			for(int i = 0; i < tmpRegoCode.Length; i++)
			{
				tmpRegoCode1= tmpRegoCode1 + tmpRegoCode.Substring(i, 1) + tmpRegoCode.Substring(tmpRegoCode.Length - i - 1, 1);
			}
			tmpRegoCode = tmpRegoCode2 + tmpRegoCode1;
			
			tmpRegoCode1= string.Empty;
			// This second pass takes the character from the end first. Otherwise it follows the
			// same interleaving as the first pass.
			for(int i = 0; i < tmpRegoCode.Length; i++)
			{
				tmpRegoCode1= tmpRegoCode1 + tmpRegoCode.Substring( tmpRegoCode.Length - i - 1, 1) + tmpRegoCode.Substring(i, 1);
			}
			
			tmpRegoCode = tmpRegoCode2 + tmpRegoCode1;
			tmpRegoCode1= string.Empty;
			
			for (int i = 0; i < tmpRegoCode.Length; i++)
			{
				tmpRegoCode1= tmpRegoCode1 + tmpRegoCode.Substring(i, 1) + tmpRegoCode.Substring(tmpRegoCode.Length - i - 1, 1);
			}
			
			// Overlapping two-digit windows are read from index 4. Values 50 to 57 and 65 to 90
			// are used as character codes, giving '2' to '9' and 'A' to 'Z', and 1 to 26 become
			// 'A' to 'Z' by adding 64. For example, "72" gives 'H' and "05" gives 'E', while other
			// values are skipped. Collection stops at 30 characters.
			int y = tmpRegoCode1.Length - 5;
			for (int i = 4; i < y; i++)
			{
				int x = Convert.ToInt32( tmpRegoCode1.Substring(i, 2));
				if(x >= 50 && x <= 57 || x >= 65 && x <= 90)
				{
					byte[] b = {Convert.ToByte( x)};
					RegoCode1+= ascii.GetString(b);
				}
				else if(x >= 1 && x <= 26)
				{
					byte[] b = {Convert.ToByte( x + 64)};
					RegoCode1+= ascii.GetString(b);
				}
				if ( RegoCode1.Length >= 30 )
				{
					break;
				}
			}
			
			if(RegoCode1.Length <= 12)
				RegoCode1= RegoCode1.PadRight( 12 - RegoCode1.Length, 'Z');
			else
			{
				tmpRegoCode = string.Empty;
				// Takes the first and last characters alternately, six times. For example,
				// "ABCDEFGHIJKLM" becomes "AMBLCKDJEIFH".
				for(int i = 0; i < 6; i++)
				{
					tmpRegoCode = tmpRegoCode + RegoCode1.Substring(i, 1);
					tmpRegoCode = tmpRegoCode + RegoCode1.Substring(RegoCode1.Length - i - 1, 1);
				}
				RegoCode1= tmpRegoCode;
			}
			
			// A blank computed code never matches, even if pRegoCode is blank too.
			if ( ! string.IsNullOrWhiteSpace( RegoCode1 ) )
			{
				if ( RegoCode1.Equals( pRegoCode, StringComparison.CurrentCulture ) )
				{
					retVal = true;
				}
			}
			return retVal;
		}
		
		
		/// <summary>
		/// Returns the definitions whose State equals state, ignoring case. A blank state returns
		/// an empty list, and CheckForCurrentMiraTixLicense uses this as its fallback when no
		/// packages matched.
		/// </summary>
		public static List<LicenseDefinition> getPackagesForState(string state, List<LicenseDefinition> requiredPackages)
		{
			List<LicenseDefinition> retVal = new List<LicenseDefinition>();
			
			if(string.IsNullOrWhiteSpace(state))
				return retVal;
			
			foreach(LicenseDefinition ld in requiredPackages)
			{
				if(ld.State.Equals(state, StringComparison.CurrentCultureIgnoreCase))
				{
					retVal.Add(ld);
				}
			}
			
			return retVal;
		}
		
	}//Class: Registration

}//Namespace
