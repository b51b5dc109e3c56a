namespace MiraTix.DeviceCommunication.ZALDERENSyncService
{
    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public class ServiceCommClient : System.ServiceModel.ClientBase<IServiceComm>, IServiceComm
    {
        public ServiceCommClient()
        {
        }

        public ServiceCommClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
        }

        public ServiceCommClient(string endpointConfigurationName, string remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public ServiceCommClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public ServiceCommClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public ConnectionStatus Auth(string idn)
        {
            return Channel.Auth(idn);
        }

        public Status getStatus(string idn)
        {
            return Channel.getStatus(idn);
        }

        public void updateStatus(string idn, Status i)
        {
            Channel.updateStatus(idn, i);
        }

        public string[] getFilelist(string idn)
        {
            return Channel.getFilelist(idn);
        }

        public int giveFilelist(string idn, string[] list)
        {
            return Channel.giveFilelist(idn, list);
        }

        public userfile getFileFromPC(string idn, string fname)
        {
            return Channel.getFileFromPC(idn, fname);
        }

        public int giveFile(string idn, userfile file)
        {
            return Channel.giveFile(idn, file);
        }

        public userfile getFiles(string idn)
        {
            return Channel.getFiles(idn);
        }

        public void setWorkingDirectory(string idn, string dir)
        {
            Channel.setWorkingDirectory(idn, dir);
        }

        public MessageParms get_ServiceID()
        {
            return Channel.get_ServiceID();
        }
    }
}
