using System;
using System.IO;
using System.Net;
using DalriRen;
using MiraTix.Common;
using TorvoVan;

namespace DaldaNor
{
    /// <summary>
    /// Runs one update of the programs in appPath from the update server of the local settings
    /// (ServerURL, ServerUpdateFolder), listing the EXEs it cannot replace in the outstanding list.
    /// </summary>
    public class UpdateManager
    {
        public delegate void ErrorThrowEventHandler(object sender, ErrorThrownArgs e);
        public event ErrorThrowEventHandler ErrorThrown;

        private const string UPDATE_FOLDER = "Updates";

        private readonly AutoUpdate m_AutoUpdate;
        private readonly LocalSettings m_Settings;
        private readonly string m_OutstandingListPath;
        private readonly string m_Separator;
        private readonly bool m_ResetDownload;

        /// <param name="resetDownload">Start afresh, dropping what an earlier run downloaded; false
        /// continues that run.</param>
        public UpdateManager(AutoUpdate.HandleUpdateProgressMessage progress, string outstandingListPath, string separator, bool resetDownload, string appPath)
        {
            m_OutstandingListPath = outstandingListPath;
            m_Separator = separator;
            m_ResetDownload = resetDownload;
            m_Settings = SettingsUtils.LoadLocalSettingsFile(new FileFunctions(Environment.MachineName, Environment.UserName), appPath);
            m_AutoUpdate = new AutoUpdate(appPath, UPDATE_FOLDER, false);
            m_AutoUpdate.GetFileCallback = GetFile;
            m_AutoUpdate.AddProgressDelegate(progress);
        }

        public void Start()
        {
            if (m_ResetDownload)
            {
                m_AutoUpdate.ResetDownload();
            }
            m_AutoUpdate.MakeOutstandingFileList(m_OutstandingListPath, m_Separator);
            m_AutoUpdate.RunAutoUpdate();
        }

        private void GetFile(string pFilename, string pSaveLocation)
        {
            try
            {
                using (WebClient client = new WebClient { UseDefaultCredentials = true })
                {
                    client.DownloadFile(m_Settings.ServerURL + m_Settings.ServerUpdateFolder + pFilename, pSaveLocation);
                }
            }
            catch (Exception ex)
            {
                // A failed download stops the whole update.
                m_AutoUpdate.StopProcess();
                if (File.Exists(pSaveLocation))
                {
                    File.Delete(pSaveLocation);
                }
                ErrorThrown?.Invoke(this, new ErrorThrownArgs("Could not download " + pFilename + ":\n" + ex.Message));
            }
        }
    }
}
