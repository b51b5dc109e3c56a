using System;

namespace MiraTix.DeviceCommunication
{
    public enum SyncClientType
    {
        WindowsPhone
    }

    /// <summary>
    /// The states of the connection to the device, reported as their names.
    /// </summary>
    public enum MobileConnectionState
    {
        NOT_CONNECTED,
        INSTALLING,
        INSTALLED,
        NOT_INSTALLED,
        CONNECTING,
        AUTHORISING,
        CONNECTED
    }

    /// <summary>
    /// A connected handheld device, as the desktop asks things of it.
    /// </summary>
    public interface ISyncClient
    {
        SyncClientType Type { get; set; }
        Version Version { get; }
        string DeviceModel { get; set; }
        string OS { get; set; }
        int InspectionCount { get; }
        string ClientIdentifier { get; set; }
        string Name { get; set; }
        bool IsPaired { get; set; }

        void RequestFileList();
        void RequestTemplateList();
        void RequestFile(string filename);
        void RequestFiles(string[] files);
        void SendFile(string filename);
        void SendFile(string filename, string destName, params string[] args);
        void SendFiles(string[] files);
        void DeleteFiles(string[] files);
    }
}
