/*
 * Holds application preferences (history limit, main window size, default port and an ignore flag)
 * in one lazily created object that copies them from Properties.Settings.Default when it is first
 * built. The properties start from their initializers, and LoadAppUserSettings then overwrites
 * them from the stored settings. Save copies the history limit and window size back before
 * persisting.
 */
using System;
using System.Linq;

using System.IO.Ports;

using System.Windows;
using ElneVo;

namespace ElbeNor.Utils
{
    public class SettingsHelper
    {
        // readonly lazy app config instance variable.
        private static readonly Lazy<SettingsHelper> _instance = new Lazy<SettingsHelper>(() => new SettingsHelper());
        /// <summary>
        /// Reading Instance builds the single object through Lazy&lt;T&gt;, whose default mode
        /// creates it once even under concurrent first access; building it runs the private
        /// constructor, which loads the stored settings.
        /// </summary>
        public static SettingsHelper Instance
        {
            get { return _instance.Value; }
        }

        public int HistoryMax
        {
            get;
            set;
        } = 500;

        public double MainWindowWidth
        {
            get;
            set;
        } = 1024d;

        public double MainWindowHeight
        {
            get;
            set;
        } = 640d;

        public int DefaultPort
        {
            get;
            set;
        } = 44300;

        public void LoadAppUserSettings()
        {
            try
            {
                Properties.Settings settings = Properties.Settings.Default;
                
                HistoryMax = settings.HistoryMax;
    
                MainWindowWidth = settings.MainWindowWidth;
                MainWindowHeight = settings.MainWindowHeight;
                DefaultPort = settings.DefaultPort;
                IgnoreDictionary = settings.IgnoreDictionary;
            }
            catch (Exception ex)
            {
                // If reading fails, properties read before the failure keep their stored values
                // and later ones keep their initializers, such as HistoryMax 500; the stored
                // settings are then reset and saved.
                DebugLogger.Logger.Append(ex);

                Properties.Settings.Default.Reset();
                Properties.Settings.Default.Save();
            }
        }

        public void Save()
        {
            try
            {
                Properties.Settings settings = Properties.Settings.Default;
                
                settings.HistoryMax = HistoryMax;
                
                settings.MainWindowWidth = MainWindowWidth;
                settings.MainWindowHeight = MainWindowHeight;
            }
            catch (Exception ex)
            {
                DebugLogger.Logger.Append(ex);
            }

            // Persisting runs even when copying into the settings threw, because it sits outside
            // the try.
            Properties.Settings.Default.Save(); 
        }

        public bool IgnoreDictionary { get; set; }

        private SettingsHelper()
        {
            LoadAppUserSettings();
        }
    }
}
