using TorvoVan;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Runtime.CompilerServices;
using MiraTix.CALTETIA.Common;
using MiraTix.Manager.Updating;
using InternalToolKit.Events.Delegates;
using ElneVo;
using System.Diagnostics;

namespace MiraTix.Manager
{
    /// <summary>
    /// Process-wide singleton that caches the template files found in TemplatesFolder. An empty
    /// cache is treated as "not loaded", so most lookups rescan the folder until at least one
    /// template exists.
    /// </summary>
    public class TemplateManager
    {
        public const string ServerTemplateFolder = "/downloads/definitions/miratix/";
        public const string ServerTemplateMasterFile = "CurrentTemplates.ini";
        public const string ServerAllTemplatesFile = "AllTemplates.ini";
        
        UserProfile _currentUser;
        string _templatesFolder;
        List<TemplateFile> _localTemplates;

        Thread _updateThread = null;

        /// <summary>
        /// Lazy&lt;T&gt; with the default mode builds the instance once, even under concurrent
        /// first access. It uses the parameterless constructor, so TemplatesFolder stays null until
        /// a caller sets it, and the folder and download helpers need it set.
        /// </summary>
        static readonly Lazy<TemplateManager> _instance = new Lazy<TemplateManager>(() => new TemplateManager());

        public UserProfile CurrentUser
        {
            get { return _currentUser; }
            set { _currentUser = value; }
        }

        public string TemplatesFolder
        {
            get { return _templatesFolder; }
            set { _templatesFolder = value; }
        }

        /// <summary>
        /// Gets the one and only Singleton instance of TemplateManager
        /// </summary>
        public static TemplateManager Instance
        {
            get
            {
                return _instance.Value;
            }
        }

        /// <summary>
        /// Default Constructor. sets member variables to default values.
        /// </summary>
        TemplateManager()
        {
            // Only the user is defaulted here. The templates folder is left null on purpose for
            // callers to assign.
            _currentUser = UserProfile.SingletonInstance;
            _localTemplates = new List<TemplateFile>();
        }

        /// <summary>
        /// Initialising Constructor. 
        /// </summary>
        /// <param name="user">The user to associate the TemplateManager with</param>
        /// <param name="templatesFolderPath">The path to the folder where templates will be stored</param>
        TemplateManager(UserProfile user, string templatesFolderPath)
        {
            _currentUser = user;
            _templatesFolder = templatesFolderPath;
            _localTemplates = new List<TemplateFile>();
        }

        /// <summary>
        /// This method is used to update templates asynchronously
        /// </summary>
        public void UpdateTemplatesAsync()
        {
            // Queues work only when no update is recorded. The calling thread is recorded at once,
            // so a second request cannot queue another update before this one starts; the
            // update then records its own thread and clears the field when it ends.
            if (Interlocked.CompareExchange(ref _updateThread, Thread.CurrentThread, null) == null)
            {
                ThreadPool.QueueUserWorkItem(UpdateTemplates);
            }
        }

        /// <summary>
        /// Checks the server's master template list for updates to the templates available to the current user
        /// and downloads those templates that have been updated
        /// </summary>
        public void UpdateTemplates(Object args = null)
        {
            _updateThread = Thread.CurrentThread;
            // If the download fails this is empty. LoadTemplatesFromMasterFile then returns null,
            // the diff returns null, and nothing is downloaded. The master file lands in the
            // templates folder, but its .ini name keeps it out of the *.adli scan.
            string masterFilePath = DownloadFile(ServerTemplateMasterFile);

            // Reload first so the hash comparison sees what is on disk now, not an older cache.
            LoadLocalTemplates();
            IEnumerable<TemplateFile> serverList = LoadTemplatesFromMasterFile(masterFilePath);
            IEnumerable<TemplateFile> filesToDownload = CompareServerListWithLocalTemplates(serverList, _currentUser);


            if (filesToDownload != null && filesToDownload.Any())
            {
                DownloadTemplates(filesToDownload);
                // Reload after downloading so the cache includes the new or replaced files.
                LoadLocalTemplates();
            }
            
            TorvoVan.IOWrapper.SafeFileDelete(masterFilePath);

            _updateThread = null;
        }

        /// <summary>
        /// Given a form title and optional suffix. It will attempt to resolve this to a local template file. If it is 
        /// unable to find a matching template locally, it will attempt to download a template matching the form title from the 
        /// master update server. If this template cannot be found it will return null.
        /// </summary>
        /// <param name="formTitle">The title of the form the template should match (For Start and End templates this should exclude the _Start/_End)</param>
        /// <param name="suffix">The suffix used to identify start and end forms "_Start" or "_End" or string.Empty for elements (default = string.Empty)</param>
        /// <returns></returns>
        public Property GetTemplateWithTitle(string formTitle, string suffix = "")
        {
            string localPath = GetTemplatePathWithTitle(formTitle, suffix);

            if(String.IsNullOrWhiteSpace(localPath))
            {
                DebugLogger.Logger.Append(String.Format("Could not find the template associated with {0}", formTitle), LogLevel.Info);
                return null;
            }


            Property toReturn = null;
            try
            {
                // A template that fails to parse is logged and reported as null, the same as one
                // that was not found.
                toReturn = Property.LoadPropertyFromXmlFile(localPath);
            }
            catch (Exception e)
            {
                DebugLogger.Logger.Append(e);
            }

            return toReturn;
        }

        /// <summary>
        /// Returns the template that matches the associated form title, with attention being drawn to if the template
        /// is an Element, Start, or End template.
        /// </summary>
        /// <param name="formTitle">The form title of the template to resolve</param>
        /// <param name="type">The type of the template to resolve</param>
        /// <returns></returns>
        public Property GetTemplateWithTitle(string formTitle, MobilePropertyType type)
        {
            // Start and End are appended by enum name with no separator. For example, code "ABC"
            // with End is looked up as title "ABCEnd".
            return GetTemplateWithTitle(formTitle, (type == MobilePropertyType.Default) ? String.Empty : type.ToString());
        }

        /// <summary>
        /// Given a form title and optional suffix. It will attempt to resolve this to a local template file. If it is 
        /// unable to find a matching template locally, it will attempt to download a template matching the form title from the 
        /// master update server. If this template cannot be found it will return an empty string.
        /// </summary>
        /// <param name="formTitle">The title of the form the template should match (For Start and End templates this should exclude the _Start/_End)</param>
        /// <param name="suffix">The suffix used to identify start and end forms "_Start" or "_End" or string.Empty for elements (default = string.Empty)</param>
        /// <returns></returns>
        public string GetTemplatePathWithTitle(string formTitle, string suffix = "")
        {
            // Null means the title could not be split into code and version. An obsolete form may
            // come back redirected to its expandable equivalent with version "@Latest".
            string[] formCodeAndVersion = FormCodeAndVersionFromTitle(formTitle);

            if(formCodeAndVersion == null)
            {
                return string.Empty;
            }


            // Loads only when the cache is empty. Templates written to disk by other means are not
            // seen until the next full reload.
            InitLocalTemplates();

            
            //Check Local Templates
            IEnumerable<TemplateFile> eligibleTemplates = _localTemplates.Where(x => x.Title.Equals(formCodeAndVersion[0] + suffix, StringComparison.CurrentCultureIgnoreCase));
            if (eligibleTemplates.Any())
            {
                // Needs a second element in the code/version array. A title with no version part
                // would fail here.
                VersionNumber formVersion = new VersionNumber(formCodeAndVersion[1]);

                // Picks the newest local version not above the requested one. If every local
                // version is newer, the search falls through to the server.
                TemplateFile file = GetClosestTemplateToVersion(eligibleTemplates, formVersion);
                if (file != null)
                {
                    // The path is rebuilt from TemplatesFolder and the file name, so it only holds
                    // while cached entries come from that folder.
                    string toReturn = Path.Combine(TemplatesFolder, file.FileNameNoExtension + ".adli");
                    return toReturn;
                }
            }

            // Server fallback: fetch the full server list, choose the nearest version the same
            // way, then download it. An empty name makes DownloadFile return empty, and nothing is
            // cached.
            string fileName = GetTemplateNameOnServerAssoicatedWithFormTitle(formCodeAndVersion[0], formCodeAndVersion[1], suffix);
            string templatePath = DownloadFile(fileName);

            // Appends without a reload, so the cache holds the new file at once. An empty or
            // missing path is ignored.
            AddTemplateFileToCache(templatePath);

            return templatePath;
        }

        /// <summary>
        /// Given a form title. It will attempt to resolve this to the local template file. If it is 
        /// unable to find a matching template locally, it will attempt to download a template matching the form title from the 
        /// master update server. If this template cannot be found it will return null.
        /// </summary>
        /// <param name="formTitle"></param>
        /// <returns>The template file matching the form title</returns>
        public TemplateFile GetTemplateFileWithTitle(string formTitle)
        {
            // This may download a template as a side effect. The name match below is
            // case-sensitive, unlike the title matches elsewhere.
            string templateFileName = Path.GetFileNameWithoutExtension(GetTemplatePathWithTitle(formTitle, String.Empty));
            return _localTemplates.FirstOrDefault(x => x.FileNameNoExtension.Equals(templateFileName));
        }

        /// <summary>
        /// Returns a boolean value if the TemplateManager has found a Start and End template for the given form title
        /// </summary>
        /// <param name="formTitle"></param>
        /// <returns></returns>
        public bool HasStartAndEndWithTitle(string formTitle)
        {
            string[] formCodeAndVersion = FormCodeAndVersionFromTitle(formTitle);

            if(formCodeAndVersion == null)
            {
                return false;
            }

            InitLocalTemplates();

            // The titles are matched whole, as GetTemplateWithTitle looks them up: code "AB" needs
            // "ABStart" and "ABEnd".
            TemplateFile file = _localTemplates.FirstOrDefault(x => x.Title.Equals(formCodeAndVersion[0] + "Start", StringComparison.CurrentCultureIgnoreCase));

            if(file == null)
            { 
                return false;
            }

            return _localTemplates.Any(x => x.Title.Equals(formCodeAndVersion[0] + "End", StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Given a form title. It will verify if there is an equivalent local template for this form.
        /// 
        /// </summary>
        /// <param name="formTitle"></param>
        /// <returns>True if a local template exists for the form</returns>
        public bool IsValidForm(string formTitle)
        {
            string[] formCodeAndVersion = FormCodeAndVersionFromTitle(formTitle);

            if(formCodeAndVersion == null)
            {
                return false;
            }

            InitLocalTemplates();

            // Prefix match as well: any local template whose title begins with the code counts,
            // including Start and End variants.
            return (_localTemplates.FirstOrDefault(x => x.Title.StartsWith(formCodeAndVersion[0], StringComparison.CurrentCultureIgnoreCase)) != null);
        }

        /// <summary>
        /// Returns null when there is no user, registration or state list. Otherwise it returns the
        /// highest version per title among templates in the user's states.
        /// </summary>
        public IEnumerable<TemplateFile> FindLatestLocalTemplatesAssociatedWithUser(UserProfile user)
        {
            if (user == null || user.CurrentRego == null)
            {
                return null;
            }

            IEnumerable<string> statesUsed = user.CurrentRego.AvailableStates();

            if(statesUsed == null)
            {
                return null;
            }

            InitLocalTemplates();

            // Lazy query over the cached list instance. A reload or an addition puts a new list in
            // its place, so this one is left as it was.
            return _localTemplates.Where(element => statesUsed.FirstOrDefault(s => s.Equals(element.State, StringComparison.CurrentCultureIgnoreCase)) != null)
                                    .GroupBy(element => element.Title)
                                    .Select(groups => groups.OrderByDescending(x => x.Version).First());
        }

        /// <summary>
        /// Takes a list of server Templates and returns the templates that need to be updated locally
        /// </summary>
        /// <param name="serverTemplates"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        IEnumerable<TemplateFile> CompareServerListWithLocalTemplates(IEnumerable<TemplateFile> serverTemplates, UserProfile user)
        {
            if (_localTemplates.Count == 0)
            {
                LoadLocalTemplates();
            }

            IEnumerable<TemplateFile> filteredData = serverTemplates;
            
            if(serverTemplates == null)
            {
                return null;
            }

            if (user != null)
            {
                // A null state list, or no registration, means no state filtering: every server
                // template is considered.
                IEnumerable<string> statesUsed = user.CurrentRego?.AvailableStates();

                if (statesUsed != null)
                {
                    filteredData = serverTemplates.Where(x => statesUsed.FirstOrDefault(s => s.Equals(x.State, StringComparison.CurrentCultureIgnoreCase)) != null);
                }
            }

            // With no local templates, every filtered server entry is downloaded.
            if (_localTemplates.Count == 0)
            {
                return filteredData;
            }

            // A template is fetched when no local file has the same name (case-insensitive) or
            // when its hash differs.
            return from x in filteredData
                   let y = _localTemplates.FirstOrDefault(t => t.FileNameNoExtension.Equals(x.FileNameNoExtension, StringComparison.CurrentCultureIgnoreCase))
                   where (y == null || !y.Hash.Equals(x.Hash))
                   select x;
        }

        string[] FormCodeAndVersionFromTitle(string title)
        {
            string[] toReturn = SettingsManager.formCodeAndVersionFromTitle(title);

            return CheckForObsoleteForm(toReturn);
        }

        /// <summary>
        /// Mutates the passed array in place. Only a matched, non-expandable form definition is
        /// rewritten to its expandable equivalent's title.
        /// </summary>
        string[] CheckForObsoleteForm(string[] codeAndVersion)
        {
            if (codeAndVersion == null || codeAndVersion.Length == 0)
            {
                return codeAndVersion;
            }

            if (CurrentUser == null)
            {
                return codeAndVersion;
            }

            string formCode = codeAndVersion[0];

            FormDefinition fd = CurrentUser.LocalSettings.FormDefinitions.FirstOrDefault(x => x.TitleMatches.FirstOrDefault(y => y.Equals(formCode, StringComparison.CurrentCultureIgnoreCase)) != null);

            if (fd == null)
            {
                return codeAndVersion;
            }

            if (fd.IsExpandable)
            {
                return codeAndVersion;
            }

            codeAndVersion[0] = CurrentUser.LocalSettings.GetFormTitle(fd.ExpandableEquivalent);

            if (codeAndVersion.Length > 1)
            {
                // "Latest" is written only when the array has a version slot.
                codeAndVersion[1] = "Latest";
            }

            return codeAndVersion;
        }

        /// <summary>
        /// Example: "AB-12@3" becomes "AB123": dashes removed, text trimmed, version appended.
        /// Anything after a second '@' is dropped.
        /// </summary>
        string CreateTemplateFileNameFromTitle(string title)
        {
            if (String.IsNullOrWhiteSpace(title))
            {
                return String.Empty;
            }

            string templateFileName = String.Empty;
            
            //split the title into parts
            string[] titleArray = title.Split('@');

            //form Code is everything before the '@'
            templateFileName = titleArray[0].Replace("-", String.Empty).Trim();

            //if there is a version append Version
            if (titleArray.Length > 1)
            {
                templateFileName += titleArray[1].Trim();
            }
            return templateFileName;
        }
        
        /// <summary>
        /// Saves into the templates folder under the same name. Returns the path only for a
        /// non-empty file; a zero-length result is deleted and reported as empty.
        /// </summary>
        string DownloadFile(string fileName)
        {
            if (String.IsNullOrWhiteSpace(fileName))
            {
                return String.Empty;
            }

            AutoUpdateWrapper auto = AutoUpdateWrapper.SingletonInstance;

            // The server address comes from the global user profile, not from CurrentUser.
            string serverUrl = UserProfile.SingletonInstance.LocalSettings.CurrentLocalSettings.ServerURL;

            string destination = Path.Combine(_templatesFolder, fileName);

            // Joined by plain concatenation, so a ServerURL ending in '/' produces a double slash
            // before "downloads".
            auto.DownloadFile(serverUrl + ServerTemplateFolder + fileName, destination);

            FileInfo file = new FileInfo(destination);

            if(file.Exists)
            {
                if (file.Length > 0)
                {
                    return destination;
                }
                else
                {
                    IOWrapper.SafeFileDelete(file.FullName);
                    return string.Empty;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Parses a file which contains all template file names and returns an array of all template names
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        static IEnumerable<string> ParseAllTemplatesFile(string filePath)
        {
            // A missing or blank path yields an empty sequence. Every line is kept as read, blank
            // lines included.
            if (String.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
            {
                return new string[0];
            }

            List<string> toReturn = new List<string>();

            using (FileStream fs = new FileStream(filePath, FileMode.Open))
            {
                using (StreamReader sr = new StreamReader(fs))
                {
                    while (!sr.EndOfStream)
                    {
                        toReturn.Add(sr.ReadLine());
                    }
                }
            }

            return toReturn.ToArray();
        }
        
        /// <summary>
        /// Compares all the templates within the given group and returns the version which is closest to the given version without exceeding it
        /// </summary>
        /// <param name="templates"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        TemplateFile GetClosestTemplateToVersion(IEnumerable<TemplateFile> templates, VersionNumber version)
        {
            // Versions above the requested one are excluded, then the highest remaining wins. For
            // example, 1, 2 and 4 with a request for 3 gives 2. Returns null when all are higher.
            List<TemplateFile> files = templates.Cast<TemplateFile>().Where(x => x.Version.CompareTo(version) <= 0).OrderByDescending(x => x.Version).ToList();

            return (files.Count > 0) ? files[0] : null;
        }

        void InitLocalTemplates()
        {
            if (_localTemplates == null || _localTemplates.Count == 0)
            {
                LoadLocalTemplates();
            }
        }


        /// <summary>
        /// Loads all of the template files in the local TemplateFolder into the list of _localTemplates. 
        /// </summary>
        void LoadLocalTemplates()
        {
            // A new list replaces the cached one whole, so a lookup on another thread still reads
            // the list it started on. The cache ends empty, not stale, when the folder has no
            // templates. LoadTemplateFilesAtPath returns null in that case, hence the check below.
            List<TemplateFile> localTemplates = LoadTemplateFilesAtPath(_templatesFolder);


            if (localTemplates == null || localTemplates.Count == 0)
            {
                _localTemplates = new List<TemplateFile>();
                return;
            }

            _localTemplates = localTemplates;
        }

        static IEnumerable<TemplateFile> LoadTemplatesFromMasterFile(string masterFilePath)
        {
            if (String.IsNullOrWhiteSpace(masterFilePath))
            {
                return null;
            }

            try
            {

                // The master list is read as XML despite its .ini name. A parse failure is logged
                // and yields null, which stops all downloads for this run.
                IEnumerable<TemplateFile> toReturn = utils.LoadXml<List<TemplateFile>>(masterFilePath);
                return toReturn;
            }
            catch (Exception e)
            {
                DebugLogger.Logger.Append(e);
            }

            return null;
        }

        void DownloadTemplates(IEnumerable<TemplateFile> filesToDownload)
        {
            foreach (TemplateFile file in filesToDownload)
            {
                // Overwrites each local copy. A failed download is not reported here; the file is
                // simply absent from the next reload.
                DownloadFile(file.FileNameNoExtension + ".adli");
            }
        }

        IEnumerable<TemplateFile> ListAllTemplatesOnServer()
        {
            // This list is plain text, one file name per line. Only .adli entries are kept.
            string filePath = DownloadFile(ServerAllTemplatesFile);

            List<TemplateFile> toReturn = new List<TemplateFile>();

            if (String.IsNullOrWhiteSpace(filePath))
            {
                return toReturn;
            }

            try
            {
                IEnumerable<string> array = ParseAllTemplatesFile(filePath);

                toReturn.AddRange(array.Where(f => Path.GetExtension(f).Equals(".adli", StringComparison.CurrentCultureIgnoreCase)).Select(f => new TemplateFile(f, false)));

                // On an exception this delete is skipped, and the list file stays in the templates
                // folder.
                TorvoVan.IOWrapper.SafeFileDelete(filePath);
            }
            catch (Exception e)
            {
                DebugLogger.Logger.Append(e);
            }

            return toReturn;
        }

        string GetTemplateNameOnServerAssoicatedWithFormTitle(string formCode, string formVersion, string suffix)
        {
            IEnumerable<TemplateFile> templatesOnServer = ListAllTemplatesOnServer();

            if (!templatesOnServer.Any())
            {
                return string.Empty;
            }

            IEnumerable<TemplateFile> eligibleTemplates = templatesOnServer.Where(x => x.Title.Equals(formCode + suffix, StringComparison.CurrentCultureIgnoreCase));

            if (eligibleTemplates.Any())
            {
                VersionNumber formVersionObj = new VersionNumber(formVersion);
                TemplateFile file = GetClosestTemplateToVersion(eligibleTemplates, formVersionObj);
                if (file != null)
                {
                    // Path.Combine with a single argument returns the name unchanged.
                    return Path.Combine(file.FileNameNoExtension + ".adli");
                }
            }

            return string.Empty;
        }

        void AddTemplateFileToCache(string templateFilePath)
        {
            if (_localTemplates == null || String.IsNullOrWhiteSpace(templateFilePath))
            {
                return;
            }

            if (!File.Exists(templateFilePath))
            {
                return;
            }

            // Unlike LoadTemplateFilesAtPath, an exception from the TemplateFile constructor
            // propagates to the caller here.
            TemplateFile file = new TemplateFile(templateFilePath, true);
            _localTemplates = new List<TemplateFile>(_localTemplates) { file };
        }

        /// <summary>
        /// Returns null rather than an empty list when no *.adli files exist. Files that fail to
        /// load are logged and skipped. A missing folder makes Directory.GetFiles throw.
        /// </summary>
        public static List<TemplateFile> LoadTemplateFilesAtPath(string templateFolderPath)
        {
            string[] templateFiles = Directory.GetFiles(templateFolderPath, "*.adli", SearchOption.TopDirectoryOnly);
            if (templateFiles.Length == 0)
            {
                return null;
            }

            List<TemplateFile> tempLocalTemplates = new List<TemplateFile>();
            foreach (string templatePath in templateFiles)
            {
                try
                {
                    TemplateFile file = new TemplateFile(templatePath, true);
                    tempLocalTemplates.Add(file);
                }
                catch (Exception e)
                {
                    DebugLogger.Logger.Append(e);
                }
            }

            return tempLocalTemplates;
        }
    }
}
