using System.Runtime.Serialization;
using System.ServiceModel;

// The sync service's data contracts are named after its CLR namespace; the client's copies match them on the wire.
[assembly: ContractNamespace("http://schemas.datacontract.org/2004/07/ZALDERENSync", ClrNamespace = "MiraTix.DeviceCommunication.ZALDERENSyncService")]

namespace MiraTix.DeviceCommunication.ZALDERENSyncService
{
    // The client side of the sync service's contract (014 ZALDERENService).

    public enum MessageParms
    {
        Disconnect = 0,
        Connect = 1,
        SYNC_SERVICE_ID = 80801,
    }

    /// <summary>
    /// The service's statuses; the desktop reads some of them under its own names.
    /// </summary>
    public enum Status
    {
        Idle = 0,
        /// <summary>A device is connected and nothing is under way.</summary>
        Connected = Idle,
        SendPhoneList = 1,
        /// <summary>The device's list of inspections is being read.</summary>
        Syncing = SendPhoneList,
        SendPhoneListCompleted = 2,
        /// <summary>The device's list of inspections has arrived.</summary>
        Completed = SendPhoneListCompleted,
        SendToPhone = 3,
        CompleteSendToPhone = 4,
        /// <summary>The files have been sent to the device.</summary>
        SyncSuccessful = CompleteSendToPhone,
        TransferDone = CompleteSendToPhone,
        SendToZALDEREN = 5,
        ReadyToZALDEREN = 6,
        CompleteSendToZALDEREN = 7,
        /// <summary>The files have been received from the device.</summary>
        UploadComplete = CompleteSendToZALDEREN,
        /// <summary>The files have been received from the device over TCP.</summary>
        FilesUploaded = CompleteSendToZALDEREN,
        DeleteInspections = 8,
        CRUD = DeleteInspections,
        DeleteInspectionsComplete = 9,
        CRUDDone = DeleteInspectionsComplete,
        /// <summary>The files have been removed on the device.</summary>
        RemoteFileRemoved = DeleteInspectionsComplete,
        Connecting = 10,
        Aborted = 11,
        TransferFailed = Aborted,
        /// <summary>No device is connected (the desktop's own status, never sent).</summary>
        NoClient = 12,
        Disconnected = NoClient,
    }

    public enum ConnectionStatus
    {
        NoMatchingUsername = 0,
        UsernameInUse = 1,
        Connected = 2,
    }

    public struct userfile
    {
        public byte[] file;
        public string filename;
        public int fileno;
    }

    [ServiceContract]
    public interface IServiceComm
    {
        [OperationContract]
        ConnectionStatus Auth(string idn);

        [OperationContract]
        Status getStatus(string idn);

        [OperationContract]
        void updateStatus(string idn, Status i);

        [OperationContract]
        string[] getFilelist(string idn);

        [OperationContract]
        int giveFilelist(string idn, string[] list);

        [OperationContract]
        userfile getFileFromPC(string idn, string fname);

        [OperationContract]
        int giveFile(string idn, userfile file);

        [OperationContract]
        userfile getFiles(string idn);

        [OperationContract]
        void setWorkingDirectory(string idn, string dir);

        [OperationContract]
        MessageParms get_ServiceID();
    }

    [ServiceContract(Name = "ICallbackInterface")]
    public interface IManagerConnectionCallback
    {
        [OperationContract(IsOneWay = true)]
        void updateManager(int status, string uid);

        [OperationContract(IsOneWay = true)]
        void heartbeat();

        [OperationContract(IsOneWay = true)]
        void pushStatus(Status status);

        [OperationContract(IsOneWay = true)]
        void transactionUpdate(int count, int total);
    }

    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IManagerConnectionCallback))]
    public interface IManagerConnection : IServiceComm
    {
        [OperationContract]
        int AuthPC(string idn);
    }

    /// <summary>
    /// The desktop's duplex connection to the sync service.
    /// </summary>
    public class ManagerConnectionClient : DuplexClientBase<IManagerConnection>, IManagerConnection
    {
        public ManagerConnectionClient(InstanceContext callbackInstance, string endpointConfigurationName)
            : base(callbackInstance, endpointConfigurationName)
        {
        }

        public int AuthPC(string idn) { return Channel.AuthPC(idn); }
        public ConnectionStatus Auth(string idn) { return Channel.Auth(idn); }
        public Status getStatus(string idn) { return Channel.getStatus(idn); }
        public void updateStatus(string idn, Status i) { Channel.updateStatus(idn, i); }
        public string[] getFilelist(string idn) { return Channel.getFilelist(idn); }
        public int giveFilelist(string idn, string[] list) { return Channel.giveFilelist(idn, list); }
        public userfile getFileFromPC(string idn, string fname) { return Channel.getFileFromPC(idn, fname); }
        public int giveFile(string idn, userfile file) { return Channel.giveFile(idn, file); }
        public userfile getFiles(string idn) { return Channel.getFiles(idn); }
        public void setWorkingDirectory(string idn, string dir) { Channel.setWorkingDirectory(idn, dir); }
        public MessageParms get_ServiceID() { return Channel.get_ServiceID(); }
    }
}
