using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using MiraTix.DeviceCommunication;
using MiraTix.DeviceCommunication.ZALDERENSyncService;
using MiraTix.Manager;

namespace ElbeNor.Utils
{
    /// <summary>
    /// A connected device as the app lists it: the device's ISyncClient, raising PropertyChanged
    /// for what the views show, with the dictionary and template exchanges the app asks of it.
    /// </summary>
    public class NotifySyncClient : ISyncClient, INotifyPropertyChanged
    {
        public const string DeviceDictionaryFile = "local.dic";
        private readonly ISyncClient _client;
        private bool _autoConnect;

        public NotifySyncClient(ISyncClient client)
        {
            _client = client;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Called with the device when AutoConnect is turned on.</summary>
        public Action<ISyncClient> AutoConnectAction { get; set; }

        /// <summary>Where the device's command statuses go.</summary>
        public Action<Status> StatusChangedAction { get; set; }

        /// <summary>Connect to this device whenever it is there.</summary>
        public bool AutoConnect
        {
            get { return _autoConnect; }
            set
            {
                if (_autoConnect == value) return;
                _autoConnect = value;
                OnPropertyChanged(nameof(AutoConnect));
                if (value) AutoConnectAction?.Invoke(this);
            }
        }

        /// <summary>The device reaches the app through the sync service (ZALDERENManager).</summary>
        public bool IsClientZALDERENManager
        {
            get { return _client is ZALDERENManager; }
        }

        /// <summary>Sends the app's dictionary for the device (distributed.dic in the mobile inspections folder).</summary>
        public void SendDictionary()
        {
            string dictionary = Path.Combine(UserProfile.SingletonInstance.CurrentUserSettings.MobileInspectionPath, ZALDERENDictionaryManager.DISTRIBUTED_DICTIONARY_FILE);
            if (File.Exists(dictionary)) _client.SendFile(dictionary);
        }

        /// <summary>Asks the device for its own dictionary (local.dic).</summary>
        public void RequestDictionary()
        {
            _client.RequestFile(DeviceDictionaryFile);
        }

        /// <summary>Sends each template file under its own name.</summary>
        public void SendTemplateFiles(IEnumerable<TemplateFile> templates)
        {
            foreach (TemplateFile template in templates)
            {
                string path = Path.Combine(TemplateManager.Instance.TemplatesFolder ?? string.Empty, template.FileNameNoExtension + ".adli");
                if (File.Exists(path)) _client.SendFile(path, Path.GetFileName(path), template.Title);
            }
        }

        public SyncClientType Type { get { return _client.Type; } set { _client.Type = value; OnPropertyChanged(nameof(Type)); } }
        public Version Version { get { return _client.Version; } }
        public string DeviceModel { get { return _client.DeviceModel; } set { _client.DeviceModel = value; OnPropertyChanged(nameof(DeviceModel)); } }
        public string OS { get { return _client.OS; } set { _client.OS = value; OnPropertyChanged(nameof(OS)); } }
        public int InspectionCount { get { return _client.InspectionCount; } }
        public string ClientIdentifier { get { return _client.ClientIdentifier; } set { _client.ClientIdentifier = value; OnPropertyChanged(nameof(ClientIdentifier)); } }
        public string Name { get { return _client.Name; } set { _client.Name = value; OnPropertyChanged(nameof(Name)); } }
        public bool IsPaired { get { return _client.IsPaired; } set { _client.IsPaired = value; OnPropertyChanged(nameof(IsPaired)); } }

        public void RequestFileList() { _client.RequestFileList(); }
        public void RequestTemplateList() { _client.RequestTemplateList(); }
        public void RequestFile(string filename) { _client.RequestFile(filename); }
        public void RequestFiles(string[] files) { _client.RequestFiles(files); }
        public void SendFile(string filename) { _client.SendFile(filename); }
        public void SendFile(string filename, string destName, params string[] args) { _client.SendFile(filename, destName, args); }
        public void SendFiles(string[] files) { _client.SendFiles(files); }
        public void DeleteFiles(string[] files) { _client.DeleteFiles(files); }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
