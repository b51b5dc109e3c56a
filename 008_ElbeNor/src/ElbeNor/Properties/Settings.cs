/*
 * Holds five per-user settings. Each is read and written through the base class's string-keyed
 * store and cast back to its declared type, and its default is used until the user saves a value.
 */
using System.Configuration;

namespace ElbeNor.Properties
{
    /// <summary>
    /// The app's user settings, with the defaults SettingsHelper starts from.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// One shared instance is wrapped by Synchronized so that all threads reach the same
        /// settings through Default.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The indexer key must match the property name, because the base class finds the setting
        /// by that name; the default text is converted to the property's type.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("500")]
        public int HistoryMax
        {
            get { return (int)this["HistoryMax"]; }
            set { this["HistoryMax"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1024")]
        public double MainWindowWidth
        {
            get { return (double)this["MainWindowWidth"]; }
            set { this["MainWindowWidth"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("640")]
        public double MainWindowHeight
        {
            get { return (double)this["MainWindowHeight"]; }
            set { this["MainWindowHeight"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("44300")]
        public int DefaultPort
        {
            get { return (int)this["DefaultPort"]; }
            set { this["DefaultPort"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IgnoreDictionary
        {
            get { return (bool)this["IgnoreDictionary"]; }
            set { this["IgnoreDictionary"] = value; }
        }
    }
}
