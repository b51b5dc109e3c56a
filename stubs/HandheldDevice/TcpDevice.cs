// Stand-in for the handheld device connected over TCP (USB or Wi-Fi): it connects to the desktop's
// port through JalsaZo's TCPConnector and answers the desktop's requests from its folder of
// inspections with 005's sync commands.
using JalsaZo.TCPConnector;
using MiraTix.DeviceCommunication.TcpCommunicationsFramework;
using MiraTix.DeviceCommunication.WiFiSyncServer;

namespace HandheldDevice
{
    public class TcpDevice
    {
        private readonly TCPConnector _connector;

        public TcpDevice(string folder)
        {
            _connector = new TCPConnector(SyncCommand.DeviceCommands(folder), TcpFramework.HeartbeatTimeout, new SyncLogger(), "HandheldDevice");
        }

        public bool Connected
        {
            get { return _connector.Connected; }
        }

        public bool Connect(string host, int port)
        {
            return _connector.Connect(host, port, new SyncServerAuthenticator(), new SyncServerSecurity(), 5, TcpFramework.ConnectTimeout);
        }

        public void Disconnect()
        {
            _connector.Disconnect();
        }
    }
}
